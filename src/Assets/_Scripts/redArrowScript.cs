/*
 * Bobs the object vertically on a sine of a per-step counter and destroys it five seconds after
 * Start.
 */
using UnityEngine;

public class redArrowScript : MonoBehaviour {

	private float myTime;
	private int deg;
	void Start () {
		myTime = Time.time;
	}
	void FixedUpdate()
	{
		if(Time.time-myTime>=5)
			Destroy(gameObject);
		transform.position = new Vector3(transform.position.x, transform.position.y + Mathf.Sin(deg)/30, transform.position.z);
		deg++;
	}
}
