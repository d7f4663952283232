/*
 * Scrolls the object right each physics step, wrapping it to x = -8 at
 * Game2Script.scroll_world_width.
 */
using UnityEngine;

public class CloudScript : MonoBehaviour {
	public float speed;
	// Use this for initialization
	void Start () {
		// The integer overload gives 1 or 2, so the object moves 0.001 or 0.002 units per step.
		speed = Random.Range(1,3);
	}
	
	void FixedUpdate () {
		transform.position = new Vector3(transform.position.x + speed/1000,transform.position.y,transform.position.z);
		if(transform.position.x >= Game2Script.scroll_world_width){
			transform.position = new Vector3(-8,transform.position.y,transform.position.z);
		}
	}
}
