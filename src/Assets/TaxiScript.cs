/*
 * Scrolls a textured object across the world. Start_Init picks a random direction, texture and
 * off-screen start, and FixedUpdate moves it each step and calls Start_Init again once it passes
 * the far side.
 */
using UnityEngine;

public class TaxiScript : MonoBehaviour {

	
	public float speed;
	public int sorszam;
	// Use this for initialization
	public void Start_Init(float zm, int sz, int ssz)
	{

		speed = 1.0F;
		sorszam = ssz;

		// Integer Random.Range excludes 10, so it returns 1 to 9 and the rightward limo branch is
		// taken 5 times in 9.
		if(Random.Range(1,10)<=5)
		{
			transform.position = new Vector3(-11.0F-(sorszam*5), (transform.position.y-0.15F*sz), -8.0F-zm);
			renderer.material.mainTexture=Resources.Load("New_York/Anims/Limo/decor-limo") as Texture2D;

		}
		else
		{
			speed = speed * (-1);
			transform.position = new Vector3(Game2Script.scroll_world_width+(sorszam*5), (transform.position.y-0.4F*sz), -7.0F-zm);
			renderer.material.mainTexture=Resources.Load("New_York/Anims/Taxi/taxi") as Texture2D;
		}

	}
	
	void FixedUpdate () {

		transform.position = new Vector3(transform.position.x+(speed/3), transform.position.y, transform.position.z);
		if (speed > 0 && transform.position.x >= Game2Script.scroll_world_width || speed < 0 && transform.position.x <=-11.0F)
		{
			// Respawn passes zero offsets, so y stays where it is and z resets to -8 or -7.
			Start_Init (0,0,sorszam);
		}
	
	}
}
