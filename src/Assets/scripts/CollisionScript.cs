/*
 * Animates an effect tied to two cells of shared 3D grids, cycling ten textures and destroying
 * itself once either cell's frameM value leaves 0..10. Start_Init must run first, since frame
 * stays -1 until then and FixedUpdater does nothing. Unity does not call FixedUpdater by that
 * name, so an owner must call it each step.
 */
using UnityEngine;
using System.Collections;

public class CollisionScript : MonoBehaviour {
	
	public Texture2D[] horTex;
	public Texture2D[] verTex;
	private int frame = -1;
	private int counter;
	public int orient;
	private int a1;
	private int a2;
	private int a3;
	private int b1;
	private int b2;
	private int b3;
	private int[][][] frameM;
	public int[][][] coll1M;
	public int[][][] coll2M;
	public ArrayList flo;
	public void Start_Init(ArrayList fi, int o, int[][][] f, int[][][] c1, int[][][] c2, int q1, int q2, int q3, int l1, int l2, int l3){
			counter = 4;
			frame = 0;
			orient = o;
			frameM = f;
			coll1M = c1;
			coll2M = c2;
			a1 = q1;
			a2 = q2;
			a3 = q3;
			b1 = l1;
			b2 = l2;
			b3 = l3;
			flo = fi;
			if(o==0){
				this.renderer.material.mainTexture = horTex[frame];
			}
			if(o==1){
				this.renderer.material.mainTexture = verTex[frame];
			}
	}
	public void FixedUpdater(){
		if(frame >= 0){
			counter--;
			if(frameM[a1][a2][a3] > 10 || frameM[a1][a2][a3] < 0){
				coll1M[a1][a2][a3] = 0;
				coll2M[b1][b2][b3] = 0;
				// Both collision cells are cleared, and the other cell is queued into flo with its
				// indices reversed as (x=b3, y=b2, z=b1).
				flo.Add(new Vector3(b3,b2,b1));
				Game2Script.css.Remove(this);
				Destroy(this.gameObject);
			}
			if(frameM[b1][b2][b3] > 10 || frameM[b1][b2][b3] < 0){
				coll1M[a1][a2][a3] = 0;
				coll2M[b1][b2][b3] = 0;
				flo.Add(new Vector3(a3,a2,a1));
				Game2Script.css.Remove(this);
				Destroy(this.gameObject);
			}
			// Counter runs 4, 3, 2, 1, 0, so the texture advances on every fourth call.
			if(counter <= 0){
				if(orient==0){
					this.renderer.material.mainTexture = horTex[frame];
					frame++;
					if(frame==10){
						frame = 0;
					}
					counter = 4;
				}else if(orient==1){
					this.renderer.material.mainTexture = verTex[frame];
					frame++;
					if(frame==10){
						frame = 0;
					}
					counter = 4;
				}
			}
		}
	}
}
