/*
 * Serves FWater, FCoal, FWhiskey and FGold frame textures, and pipe textures. Start triggers
 * LoadFluids when the menu's age differs from loadedAge; it always records FWater names, and
 * records the other names only for the ages that use them. getTexture computes the shared slot
 * index, then loads and caches the texture for fluid 1, 5, 6 or 7 in static arrays, and other
 * fluids get null.
 */
using UnityEngine;

public class TextureHandler4 : TextureHandler {
	public string[] wtomb = new string[230];
	public string[] ctomb = new string[230];
	public string[] whtomb = new string[230];
	public string[] gtomb = new string[230];
	
	private static Texture2D[] wtomb2 = new Texture2D[230];
	private static Texture2D[] ctomb2 = new Texture2D[230];
	private static Texture2D[] whtomb2 = new Texture2D[230];
	private static Texture2D[] gtomb2 = new Texture2D[230];

	void Start()
	{
		if (loadedAge != levelmenuscript.AgeToLoad)
		{
			Debug.Log("BIGLOAD");
			LoadFluids();
			loadedAge = levelmenuscript.AgeToLoad;
		}
	}
	
	/// <summary>
	/// Hides the base LoadPipes with the same body, so calls made through a TextureHandler-typed
	/// reference run the base method instead.
	/// </summary>
	new public void LoadPipes(string age)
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
	private void LoadFluids()
	{
		int i=0;
		// This name table holds 470 entries, but getTexture only reads slots below 230, matching
		// the static caches.
		wtomb = new string[470];

		Object[] Fwaters = Resources.LoadAll("FWater", typeof(Texture2D));

		foreach (Object obj in Fwaters)
		{
		    Texture2D Fwater = (Texture2D)obj;
			wtomb[i]=Fwater.name;
			i++;
		}


		i=0;
		// FCoal and FGold names are read only for Western_Age, and FWhiskey names for Western_Age
		// or Maffia_Age; only the level menu's age is checked here.
		if (levelmenuscript.AgeToLoad=="Western_Age" )
		{
			ctomb = new string[230];
			Object[] Fcoals = Resources.LoadAll("FCoal", typeof(Texture2D));
					
			foreach (Object obj in Fcoals)
			{
				Texture2D Fcoal = (Texture2D)obj;
				ctomb[i]=Fcoal.name;
				i++;
			}
		}


			
		i=0;
		if (levelmenuscript.AgeToLoad=="Western_Age" || levelmenuscript.AgeToLoad=="Maffia_Age")
		{
			whtomb = new string[230];
			Object[] Fwhiskeys = Resources.LoadAll("FWhiskey", typeof(Texture2D));
						
			foreach (Object obj in Fwhiskeys)
			{
				Texture2D Fwhiskey = (Texture2D)obj;
				whtomb[i]=Fwhiskey.name;
				i++;
			}
		}


		i=0;
		if (levelmenuscript.AgeToLoad=="Western_Age")
		{
			gtomb = new string[230];
			Object[] Fgolds = Resources.LoadAll("FGold", typeof(Texture2D));
						
			foreach (Object obj in Fgolds)
			{
				Texture2D Fgold = (Texture2D)obj;
				gtomb[i]=Fgold.name;
				i++;
			}
		}
	}

	override public Texture2D getTexture(int fluid, int ptype, int from, int to, int frame)
	{
		int toLoad =0;
		// Frames below 100 are on the cover layer; 100 and above select the background and are
		// reduced by 100, so frame 106 becomes background frame 6.
		int cover = (frame<100)? 1:0; // cover = 0 ha bg, 1 ha pipe;

		if(frame >= 100)
			frame-=100;
		
		
		//korbe
		switch (ptype)
		{
		case 0:
			// For example, ptype 0 with entry side 3 and frame 106 takes the odd-side slot 10,
			// plus 6 makes 16.
			if (cover==0) {
				toLoad = ((from%2 != 0))? 10:0;
			} else if (cover==1) {
			toLoad = 20;
			}
			break;
		case 1:
			if (cover==0) {
				toLoad = ((from%2 != 0))? 10:0;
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
				// The cover layer of type 3 starts at 180, past the background slots 60 to 170.
				toLoad += 180;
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
				toLoad = ((from%2 != 0))? 10:0;
			} else if (cover==1) {
				toLoad = 20;
			}
		break;
		}
		if ((toLoad+frame) >= 230)
			return null;
		
		if (fluid==1)
		{	
			
			if (wtomb2[toLoad+frame] == null)
				wtomb2[toLoad+frame]=Resources.Load("FWater/"+wtomb[toLoad+frame]) as Texture2D;
			
			return wtomb2[toLoad+frame];
		}
		// Fluid 5 reads FCoal, 6 reads FWhiskey and 7 reads FGold, and each is loaded only once
		// into its static cache.
		if (fluid==5)
		{	
			
			if (ctomb2[toLoad+frame] == null)
				ctomb2[toLoad+frame]=Resources.Load("FCoal/"+ctomb[toLoad+frame]) as Texture2D;
			
			return ctomb2[toLoad+frame];
		}
		if (fluid==6)
		{	
			
			if (whtomb2[toLoad+frame] == null)
				whtomb2[toLoad+frame]=Resources.Load("FWhiskey/"+whtomb[toLoad+frame]) as Texture2D;
			
			return whtomb2[toLoad+frame];
		}
		if (fluid==7)
		{	
			
			if (gtomb2[toLoad+frame] == null)
				gtomb2[toLoad+frame]=Resources.Load("FGold/"+gtomb[toLoad+frame]) as Texture2D;
			
			return gtomb2[toLoad+frame];
		}
		return null;
	}
	
	
}
