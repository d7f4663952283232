/*
 * Plays a frame animation by swapping the Renderer's main texture, using idle and action texture
 * arrays loaded from Resources. Start_Init must run before LoadIdle and LoadAction, because the
 * arrays are sized from the frame counts it stores. ChangeState picks inactive (-1), idle (0) or
 * action (1), and each ChangeFrame call counts down and then steps one frame. A GameObject named
 * "smoke" skips the textures and drifts upward in a wave instead.
 */
using UnityEngine;

public class AnimScript : MonoBehaviour {
	public int    iframe_id; 	//frame idle
	public int    iframe_mov;	//frame action
	public int    ispeed;		//speed of idle movement
	public int    mspeed;		//speed of action movement
	public bool   iback;		//is idle animation two-way ( 0-1-0) ?
	private  int    slow;	//local idle speed recounter
	private  int    slow2;
	private  int    loc_frame;	//local current frame of idle
	private  bool   loc_back;	//keeping track of state
	public Texture2D[] idle;	//frame objs idle move
	private Texture2D[] action;	//frame objs action move
	private int state;		//current animation state: <0 - inactive, 0 - idle, 1 - action
	public bool  play = true;	//should animations change currently?
	public Vector2 pos;		//further positions
	public Vector2 posV;		//part positions
	public string sName;
	private int deg; //for smoke move

/***********************************************/
	public void Start_Init(int frame_id, int frame_mov, int idlespeed, int movspeed, bool back, Vector2 p, string animName) {
		iframe_id = frame_id;
		iframe_mov = frame_mov;
		ispeed = idlespeed;
		mspeed = movspeed;
		pos = p;
		slow = ispeed;
		loc_frame = 0;
		iback = back;
		loc_back = false;
		state = 0;
		sName = animName;
	}
/*------------------*/
	public void LoadIdle( string pathe, bool backWard) {
		// There is one slot more than the frame count; the forward loop leaves the last slot null,
		// while the backward loop fills every slot. For example, iframe_id=3 loads 3,2,1,0 into
		// slots 0..3.
		idle =new Texture2D[iframe_id+1]; 
		if (backWard == false) {
			for (int i=0; i<iframe_id; i++) { 
				// For these GameObject names, slot iframe_id-1 is never loaded and stays null;
				// ChangeFrame hides the renderer on null frames.
				if ((name=="magic" || name=="hotel") && (i==0 || i == iframe_id-1)) {idle[0] = null; continue;}
				idle[i] = Resources.Load( (pathe+""+i)) as Texture2D;
			}
			// Reusing frame 0 as the last frame makes the loop end on its starting image.
			if (sName == "bird" || sName=="lizard" || name=="dinoh" || sName=="police") idle[iframe_id-1] = Resources.Load( (pathe+""+0)) as Texture2D;
		} else {
			int j=0;
			for (int i=iframe_id; i>=0; i--) { 
				idle[j] = Resources.Load( (pathe+""+i)) as Texture2D;
				j = j+1;
			}
			if (name == "geisir") idle[0] = Resources.Load( (pathe+""+0)) as Texture2D;
		};
	}
/*---------------*/
	public void LoadAction( string pathe, bool backWard) {
		// Both loops fill only iframe_mov slots, so the trailing slot stays null.
		action =new Texture2D[iframe_mov+1]; 
		if (backWard == false) {
			for (int i=0; i<iframe_mov; i++) { 
				action[i] = Resources.Load( (pathe+""+i)) as Texture2D;
			}
		} else {
			int j=0;
			for (int i=iframe_mov-1; i>=0; i--) { 
				action[j] = Resources.Load( (pathe+""+i)) as Texture2D;
				j = j+1;
			}
		};
		if (sName == "lizard") {
			// This needs iframe_mov of at least 4, or the index falls outside the array.
			action[3] = Resources.Load( (pathe+""+2)) as Texture2D;
			action[4] = Resources.Load( (pathe+""+1)) as Texture2D;
			Debug.Log (action[4] + "," + action[3]);
		}
	}
/*---------------------*/
	public void ChangeState(int s, int sp) {
		if (s==-1 ) GetComponent<Renderer>().enabled = false;
		if (s!=state) {
			GetComponent<Renderer>().enabled = s != -1;
			// Action starts only if action frames exist and play is true. slow=0 makes the next
			// ChangeFrame draw at once.
			if ((s == 1 && iframe_mov != -1 && play) || s==0) {
				if (s == 0 && sp > 0) ispeed=sp; else
				if (s == 1 && sp > 0) mspeed=sp;
				slow = 0; loc_frame = 0; state = s;
			}
			if (s < 0) state=s;
		}
	}
/*--------------------*/
	public void ChangeFrame(bool pl) {
		slow--;
		// pl forces a step without waiting out the countdown.
		if (slow <= 0 || pl) {
			if (name != "smoke") {
				int aiframe = (state!=0)?iframe_mov:iframe_id;
				// In idle, these names keep their texture but still advance loc_frame.
				if (state==0 && sName != "cowboy" && sName != "gnome" && sName != "cbird") {
					if (idle[loc_frame] == null) {
						GetComponent<Renderer>().enabled = false;
					} else {
						GetComponent<Renderer>().enabled = true;
						GetComponent<Renderer>().material.mainTexture = idle[loc_frame];
					}
					slow=ispeed;
				} else if (state == 1) {
					GetComponent<Renderer>().material.mainTexture = action[loc_frame];
					slow = mspeed;
				}
				// Two-way example with iframe_id=3: the drawn frames run 0,1,2,3,2,1,0,0,1,
				// because direction flips after drawing the extra slot 3 and again at 0.
				if (loc_back == false && state >= 0) {
					loc_frame = loc_frame+1;
					if (loc_frame == aiframe) { 
						if (iback == false) {
							loc_frame = 0; 
							if (state == 1) state = 0;
							else if (state == 0 && name != "waterfall" && name != "dino" && name != "fountain" && name != "dragon" && name!="geisir") state = -1; 
						}	 else loc_back = !loc_back;
					}
				} else {
					// Also reached whenever state is negative.
					loc_frame = loc_frame-1; if (loc_frame < 0) { loc_frame = 0; loc_back = !loc_back; }
				}
			} else
				if (name == "smoke" && play) {
					slow2--;
					if (slow2 <= 0) {
						// Every third call, x swings by sin(deg)*4/90 and y rises 0.05; above 11
						// it resets to posV.
						transform.position = new Vector3(transform.position.x+ Mathf.Sin(deg*Mathf.Deg2Rad)*4/90 ,transform.position.y+0.05f, transform.position.z); 
						if (transform.position.y > 11f) 
							transform.position = new Vector3(posV.x,posV.y,transform.position.z);
						deg = deg + 1;
						if (deg == 360) deg = 0;
						slow2 = 3;
					}
			}

		}
	}
/*---------------------*/
	public void AddPosition(Vector2 p) {
		posV = p;
	}
/*--------------*/
	public void Hide () {
		transform.position = new Vector3(posV.x,12,transform.position.z);
	}
/*--------*/
	public void setTransform (float x, float y,float z) {
		transform.position = new Vector3(x,y,z);
	}
/****************************************/
	public string GetName() {
		// Returns the GameObject name, not sName.
		return(name);
	}

}
