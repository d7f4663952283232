using UnityEngine;

public class levelmenuscript : MonoBehaviour {
	public static int LevelToLoad;
	public static string AgeToLoad = "";
}
