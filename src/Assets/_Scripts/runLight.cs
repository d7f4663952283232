/*
 * Drives one of seven small looping effects, chosen by the type passed to Start_Init. They are a
 * light stepping along a fixed path, random or steady blinking, flame and bird texture animations,
 * a gear spinning around the point set by setPivot, and a drifting note that emits a shrinking
 * puff. The class has no Update of its own: a caller must run Start_Init once, then FoxUpdate each
 * tick. Most types count calls rather than time.
 */
using UnityEngine;

public class runLight : MonoBehaviour {
	public Texture2D[] flame;
	public Texture2D[] bird;
	
	private int pos; // speedLended lightPosition [33]
	private int type; // 0 - speedLended, 1 - lightPosition, 2 - lightupdate, 3 - intro fire, 4 - intro bird, 5 - Age of Rock gear
	private Vector3 pivot; // pivot ist used for center gears
	private int slow2;
	private int slow3 = 20;
	private int slow4 = 1; // for intro fire
	private int slow5 = 6;// for intro bird
	private int slow6 = 6;// for music note
	private int slow = 2;// for speedLended
	private GameObject puffClone;
	private int frame; // intro fire
	
	public GameObject puffPref; //  music note puff
	private bool puff;
	
	// hátterek pozicói
	private float[] xe = { 0, 0, -0.155f, -0.21f, -0.16f, -0.19f, -0.15f, -0.21f, -0.18f, -0.18f, -0.19f, -0.19f, -0.18f, -0.21f, -0.16f, 0.01f, 0.01f, 0.02f, 0, 0.12f, 0.14f, 0.16f, 0.16f, 0.14f, 0.15f, 0.15f, 0.15f, 0.15f, 0.19f, 0.16f, 0.15f, 0.17f, 0.335f };
	private float[] ye = { 0.19f, 0.16f, -0.03f, -0.02f, -0.04f, -0.03f, -0.03f, -0.04f, -0.05f, -0.03f, -0.04f, -0.05f, -0.04f, -0.04f, -0.04f, -0.14f, -0.14f, -0.14f, -0.15f, 0, 0.01f, 0.01f, 0.02f, 0.01f, 0.01f, 0.01f, 0.01f, 0.03f, 0, 0.03f, 0.01f, 0.01f, 0.54f };
	
	// kezdeti állapot beállítása	
	public void Start_Init(int a)
	{
		type = a;
		// Creates an empty object so that type 6's first puff has something to destroy.
		slow2 = Random.Range(16, 160);
		puffClone = new GameObject();
	}
	
	public void setPivot(Vector3 piv)
	{
		pivot = piv;
	}
	// mozgás
	public void FoxUpdate()
	{
	switch(type)
		{
			case 0:
			// slow restarts at 2 and acts once it falls below 0, so the light moves on every third
			// call.
			slow--;
			if(slow < 0)
			{
				// első 33 pozício a fénycsík utáni hátteré, a többi tőle felfelé.
				if(pos < 33)
				{
					// Positions 0 to 32 add their offset to the current position, so the path is
					// relative; the light hides at 32, stays hidden for positions 33 to 36, then
					// shows again at position 0.
					transform.position = new Vector3(transform.position.x + xe[pos], transform.position.y + ye[pos], transform.position.z);
					if(pos == 32)
					{
						renderer.enabled = false;
					}
				}
				else
				{
					renderer.enabled = false;
				}
				if(++pos >= 37)
				{
					pos = 0;
					renderer.enabled = true;
				}
				slow = 2;
			}
			break;
			
			case 1:
			slow2--;
			if(slow2 < 0)
			{
				// Visible stretches last 16 to 159 calls and hidden ones 4 to 29, since
				// Random.Range on ints excludes the maximum.
				renderer.enabled = !renderer.enabled;
				if(renderer.enabled == true)
				{
					slow2 = Random.Range(16, 160); // random villanás
				}
				else
				{
					slow2 = Random.Range(4, 30); // rövid, amikor "elhunytyázza magát"
				}
			}
			break;
			
			case 2:
			// Toggles visibility every 21 calls, as slow3 counts down from 20 to below 0.
			slow3--;
			if(slow3 < 0)
			{
				renderer.enabled = !renderer.enabled;
				slow3 = 20;
			}
			break;
			
			case 3:
			// Switches the flame texture every second call through frames 0 to 5, so flame needs
			// at least six textures.
			slow4--;
			if(slow4 < 0)
			{
				renderer.material.mainTexture = flame[frame];
				frame++;	
				if(frame >= 6)
				{
					frame = 0; // gyertya animáció
				}
				slow4 =  1;
			}
			break;
			
			case 4:
			// Bird frames 0 to 4 advance every seventh call.
			slow5--;
			if(slow5 < 0)
			{
				renderer.material.mainTexture = bird[frame];
				frame++;	
				if(frame >= 5)
				{
					frame = 0;
				}
				slow5 = 6;
			}
			break;
			
			case 5:
			// Spins 300 degrees per second about the z axis through pivot, which is the origin
			// unless setPivot was called.
			transform.RotateAround(pivot, Vector3.forward, Time.deltaTime * 300);
			break;
						
			case 6:
			slow6--;
			// Uses <= 0, so puff work happens every sixth call. A new puff starts 2 units left at
			// scale 50 and loses 1 from x and z per tick; after 50 ticks it reaches 0 and the next
			// tick destroys it and spawns a fresh one.
			if(slow6 <= 0)
			{
				if(puff == false)
				{
					Destroy(puffClone.gameObject);
					puffClone = (GameObject)Instantiate(puffPref, new Vector3(transform.position.x - 2, transform.position.y, transform.position.z), Quaternion.Euler(90f,180,0) );
					puffClone.transform.localScale = new Vector3(50, 0f,50);
					puffClone.renderer.material.SetColor("_Color", new Color(1,1,1,1)); 
					puff = true;
				}
				else
				{
					puffClone.transform.localScale = new Vector3(puffClone.transform.localScale.x-1, 0f, puffClone.transform.localScale.z-1);
					if (puffClone.transform.localScale.x <= 0)
					{
		                 puff = false;
		             } 
				}
				slow6 = 6;
			}
			// Drifts right 0.005 per call and wraps to x = -7 once x reaches 30.
			transform.position = new Vector3((transform.position.x < 30)?transform.position.x + 0.005f:-7, transform.position.y, transform.position.z);

			break;
		}
	}
}
