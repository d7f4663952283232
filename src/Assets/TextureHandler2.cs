/*
 * Serves FWater, FWine and FThermal frame textures. On Start, if the menu's age has changed,
 * LoadFluids always records FWater texture names and, for the matching ages, FWine and FThermal
 * names. getTexture computes the same slot layout as the base class, loads the named texture into
 * a static per-fluid cache on first use and returns it.
 */
using UnityEngine;

public class TextureHandler2 : TextureHandler {
	public string[] wtomb = new string[230];
	public string[] btomb = new string[230];
	public string[] ttomb = new string[230];
	
	/// <summary>
	/// These caches are static, so they persist across instances while each component keeps its own
	/// name tables and loadedAge.
	/// </summary>
	private static Texture2D[] wtomb2 = new Texture2D[230];
	private static Texture2D[] btomb2 = new Texture2D[230];
	private static Texture2D[] ttomb2 = new Texture2D[230];
	
	void Start()
	{
		// Skips the folder scan when this component already holds names for the selected age.
		if (loadedAge != levelmenuscript.AgeToLoad)
		{
			Debug.Log("BIGLOAD");
			LoadFluids();
			loadedAge = levelmenuscript.AgeToLoad;
		}
	}
	private void LoadFluids()
	{
		int i=0;
		wtomb = new string[230];
		Object[] Fwaters = Resources.LoadAll("FWater", typeof(Texture2D));
				
		foreach (Object obj in Fwaters)
		{
		    Texture2D Fwater = (Texture2D)obj;
			wtomb[i]=Fwater.name;
			i++;
		}


		i=0;
		// FWine names are loaded for Antic, Medieval and Maffia ages from the level menu, or for
		// Antic from the challenge menu; FThermal names below are loaded only for Antic.
		if (levelmenuscript.AgeToLoad=="Antic_Age" ||levelmenuscript.AgeToLoad=="Medieval_Age" ||levelmenuscript.AgeToLoad=="Maffia_Age" || challengemenuscript.AgeToLoad=="Antic_Age")
		{
			btomb = new string[230];
			Object[] Fwines = Resources.LoadAll("FWine", typeof(Texture2D));
					
			foreach (Object obj in Fwines)
			{
				Texture2D Fwine = (Texture2D)obj;
				btomb[i]=Fwine.name;
				i++;
			}
		}


			
		i=0;
		if (levelmenuscript.AgeToLoad=="Antic_Age" || challengemenuscript.AgeToLoad=="Antic_Age")
		{
			ttomb = new string[230];
			Object[] Fthermals = Resources.LoadAll("FThermal", typeof(Texture2D));
						
			foreach (Object obj in Fthermals)
			{
				Texture2D Fthermal = (Texture2D)obj;
				ttomb[i]=Fthermal.name;
				i++;
			}
		}
	}

	override public Texture2D getTexture(int fluid, int ptype, int from, int to, int frame)
	{
		int toLoad =0;
		int cover = (frame<100)? 1:0; // cover = 0 ha bg, 1 ha pipe;

		if(frame >= 100)
			frame-=100;
		
		
		//korbe
		switch (ptype)
		{
		case 0:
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
				// Type 2 backgrounds use slot 30, or 40 for the pairs (0,3), (3,2), (1,0) and
				// (2,1); e.g. from 1 to 0 at frame 104 gives 40+4 = 44.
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
				// toLoad is still 0 here, so the cover layer for type 2 is slot 50 plus frame.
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
		// Keeps the index inside the 230-entry caches and name tables.
		if ((toLoad+frame) >= 230)
			return null;
		
		
		if (fluid==1)
		{	
			
			if (wtomb2[toLoad+frame] == null)
				wtomb2[toLoad+frame]=Resources.Load("FWater/"+wtomb[toLoad+frame]) as Texture2D;
			
			return wtomb2[toLoad+frame];
		}
		// Fluid 3 maps to FWine and 4 to FThermal, and each slot is fetched from Resources only
		// while its cache entry is null.
		if (fluid==3)
		{	
			
			if (btomb2[toLoad+frame] == null)
				btomb2[toLoad+frame]=Resources.Load("FWine/"+btomb[toLoad+frame]) as Texture2D;
			
			return btomb2[toLoad+frame];
		}
		if (fluid==4)
		{	
			
			if (ttomb2[toLoad+frame] == null)
				ttomb2[toLoad+frame]=Resources.Load("FThermal/"+ttomb[toLoad+frame]) as Texture2D;
			
			return ttomb2[toLoad+frame];
		}
		return null;
	}
	
	
}
