/*
 * Base texture lookup for pipe slots. LoadPipes fills pipeSet from an age's Pipes resource folder,
 * and getPipeTexture maps a pipe type and state to a slot in it. getTexture turns a fluid frame
 * request into a slot index, and the age-specific subclasses override it to load fluid textures.
 */
using UnityEngine;

public class TextureHandler : MonoBehaviour {
	
	public bool loaded=false;
	
	/// <summary>
	/// Age whose assets this component last loaded; Start compares it with the menu's age.
	/// </summary>
	public string loadedAge=string.Empty;
	
	/// <summary>
	/// LoadPipes fills this in LoadAll order, so slot numbers follow how the folder's textures are
	/// returned, with room for at most 64.
	/// </summary>
	public Texture2D[] pipeSet = new Texture2D[64];
	public bool getLoaded()
	{
		return loaded;
	}
	public void setLoaded(bool l)
	{
		loaded=l;
	}
	void Start()
	{
		if (loadedAge!=levelmenuscript.AgeToLoad)
		{
			loadedAge = levelmenuscript.AgeToLoad;
		}
	}
	public void LoadPipes(string age)
	{
		Object[] Pipes =Resources.LoadAll(age+"/Pipes",typeof(Texture2D));
		int i=0;
		foreach (Object obj in Pipes)
		{
		    Texture2D tmp = (Texture2D)obj;
			pipeSet[i]=tmp;
			i++;
		}
	}
	public Texture2D getPipeTexture(int ptype, int from, int to, int alFel, bool outline)
	{
		int toLoad=0;
		
		//korbe
		switch (ptype)
		{
		// Types 0, 1 and 6 share slot 10, and types outside 0..6 keep slot 0.
		case 0:
			toLoad=10;
			break;
		case 1:
			toLoad=10;
			break;
		case 2:
			toLoad=0;
			break;
		case 3:
			toLoad=1;
			break;
		case 4:
			toLoad=2;
		break;
		case 5:
			toLoad=11;
			break;
		case 6:
			toLoad=10;
			break;
		}
		// alFel 0 returns the base slot, and alFel 1 shifts it by 15 without outline or by 30 with
		// it, e.g. ptype 5 with outline gives 11+30 = 41. Any other alFel returns null.
		if (alFel==0)
			return pipeSet[toLoad];
		if (alFel==1)
			return pipeSet[toLoad+15*((!outline)? 1:2)];//15 a kinetikus sprite-ok slot-beli eltolodasa
		return null;
	}
	public virtual Material getTexture2(int fluid, int ptype, int from, int to, int frame)
	{
		//korbe
		return null;
	}
	public virtual Texture2D getTexture(int fluid, int ptype, int from, int to, int frame)
	{
		int toLoad =0;
		// Frames of 100 or more ask for the background layer (cover 0) and are shifted back into
		// 0..99, so 105 becomes frame 5 with cover 0.
		int cover = (frame<100)? 1:0; // cover = 0 ha bg, 1 ha pipe;

		if(frame >= 100)
			frame-=100;
		//korbe
		switch (ptype)
		{
		case 0:
			if (cover==0) {
				toLoad = ((from%2!=0))? 10:0;
			} else if (cover==1) {
				toLoad = 20;
			}
			break;
		case 1:
			if (cover==0) {
				toLoad = ((from%2!=0))? 10:0;
			} else if (cover==1) {
				toLoad = 20;
			}
		break;
		case 2:
			if (cover==0) {
				toLoad = 30;
				if (from == 0 && to == 3) {
					toLoad += 10;
				} else if (from == 3 && to == 2) {
					toLoad += 10;
				} else if (from == 1 && to == 0) {
					toLoad += 10;
				} else if (from == 2 && to == 1) {
					toLoad += 10;
				}
			} else if (cover==1) {
				toLoad += 50;
			}
		break;
		case 3:
			if (cover==0) {
				// Some entry and exit pairs are first rewritten to a shared pair, e.g. (3,12)
				// becomes (2,1), giving 60+30*2 = 120.
				if (from == 0 && to == 13) {
					from = 1; to = 2;
				} else if (from == 0 && to == 23) {
					from = 2; to = 1;
				} else if (from == 3 && to == 1) {
					from = 0; to = 12;
				} else if (from == 3 && to == 12) {
					from = 2; to = 1;
				} else if (from == 3 && to == 2) {
					from = 1; to = 2;
				} else if (from == 2 && to == 13) {
					from = 1; to = 2;
				} else if (from == 2 && to == 3) {
					from = 0; to = 12;
				} else if (from == 1 && to == 3) {
					from = 2; to = 1;
				} else if (from == 1 && to == 23) {
					from = 0; to = 12;
				}
				toLoad = 60 + 30 * from;
				if (from == 0) {
					if (to == 13) {
						toLoad += 10;
					}
					if (to == 23) {
						toLoad += 20;
					}
				} else if (from == 1) {
					if (to == 23) {
						toLoad += 20;
					}
				} else if (from == 2) {
					if (to == 3) {
						toLoad += 10;
					}
					if (to == 13) {
						toLoad += 20;
					}
				} else if (from == 3) {
					if (to == 2) {
						toLoad += 10;
					}
					if (to == 12) {
						toLoad += 20;
					}
				}
			} else if (cover==1) {
				toLoad += 300;
			}
		break;
		case 4:
			if (cover==0) {
				toLoad = 190;
			} else if (cover==1) {
				toLoad = 200;
			}
		break;
		case 5:
			if (cover==0) {
				toLoad = 210;
			} else if (cover==1) {
				toLoad = 220;
			}
		break;
		case 6:
			if (cover==0) {
				toLoad = ((from%2!=0))? 10:0;
			} else if (cover==1) {
				toLoad = 20;
			}
		break;
		}

		
		// This version computes the index but returns null on every path; subclasses override
		// getTexture to return textures.
		if ((toLoad+frame) > 469)
			return null;
		
				
		return null; // korbe
	}
}
