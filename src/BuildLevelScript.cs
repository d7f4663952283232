using UnityEngine;

public class BuildLevelScript : MonoBehaviour {
	public GameObject[] caveanims = new GameObject[5];
	public Texture2D[] cavetex = new Texture2D[10];
	public int[] caveanimsidle = new int[5];
	public GameObject birdSo;
	public void SetTheScripts(int n) { }
	public void BuildLevel(string folder, int level, string age) { }
	public void Scroll(float dx, float dy, int borderX, int borderY) { }
	public void CheckTouch() { }
	public void AnimPlay() { }
}
