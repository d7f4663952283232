/*
 * Turns a fluid id, particle type, flow direction and frame into a texture for water, waste or
 * gas. Start reloads names through LoadFluids only when the requested age differs from loadedAge.
 * Water names are read for three ages, waste names for four ages or when the challenge menu asks
 * for Medieval_Age, and gas names for every age. getTexture computes a slot and loads the texture
 * with that name on first use into a static cache that all instances share.
 */
using UnityEngine;

public class TextureHandler7 : TextureHandler
{
	
	/*
	This Assumes that the frames the texture comes in are [0-9][0-9][0-9] - with variable length to match the number of frames.
	The same frames are then used for flow and for explosing physics objects.
	*/
	
	//This is just a class to store my textures :D :/
	
	public string[] wtomb = new string[230];
	/// <summary>
	/// Name arrays indexed by slot; an array whose fluid the age skips keeps 230 null slots.
	/// </summary>
	public string[] btomb = new string[230];
	public string[] mtomb = new string[230];
	
	/// <summary>
	/// Static caches shared across instances; a slot stays null until getTexture first loads it.
	/// </summary>
	private static Texture2D[] wtomb2 = new Texture2D[230];
	private static Texture2D[] btomb2 = new Texture2D[230];
	private static Texture2D[] mtomb2 = new Texture2D[230];
	
	
	void Start()
	{
		// Reloads only when the age changed; loadedAge is set after the load.
		if (loadedAge != levelmenuscript.AgeToLoad)
		{
			Debug.Log("BIGLOAD");
			LoadFluids();
			loadedAge = levelmenuscript.AgeToLoad;
		}
	}
	
	private void LoadFluids()
	{
		int o = 0;
		
		// Only these three ages read water names.
		if (levelmenuscript.AgeToLoad == "Rock_Age"
		|| levelmenuscript.AgeToLoad == "Antic_Age"
		|| levelmenuscript.AgeToLoad == "Western_Age")
		{ 
			// These name arrays have 230 slots, the same size as the caches.
			wtomb = new string[230]; //WATER
			Object[] texturesWater = Resources.LoadAll("FWater", typeof(Texture2D));
			foreach(Object a in texturesWater)
		   	{
				Texture2D theTexure = (Texture2D)a; 
				wtomb[o] = theTexure.name;
				o++;
			}
		}
		
		
		
		o = 0;
		// The last test reads challengemenuscript, so waste names also load for a Medieval
		// challenge whatever levelmenuscript holds.
		if (levelmenuscript.AgeToLoad == "Antic_Age"
		|| levelmenuscript.AgeToLoad == "Medieval_Age"
		|| levelmenuscript.AgeToLoad == "Maffia_Age"
		|| challengemenuscript.AgeToLoad == "Medieval_Age")
		{ 
			btomb = new string[230]; //Waste
			Object[] texturesbase1 = Resources.LoadAll("FWaste", typeof(Texture2D));
			foreach(Object a in texturesbase1)
		   	{
				Texture2D theTexure = (Texture2D)a; 
				btomb[o] = theTexure.name;
				o++;
			}
		}
		
		
		
		o = 0;
			// Gas names are read for every age, with no age test.
			mtomb = new string[230]; //GAS
			Object[] texturesbase2 = Resources.LoadAll("FGas", typeof(Texture2D));
			foreach(Object a in texturesbase2)
		   	{
				Texture2D theTexure = (Texture2D)a; 
				mtomb[o] = theTexure.name;
				o++;
			}
		}

	public override Texture2D getTexture(int fluid, int ptype, int from, int to, int frame)
	{
		int suffix;
		// Frames under 100 select physics; 100 and above select flow after subtracting 100.
		int getphysics = frame<100?1:0;
		
		if(frame>=100)
		{
			frame-=100;
		}
		
		suffix = 0;
		// Example: ptype 4 (explosion), frame 104 gives flow frame 4, suffix 190 and index 194;
		// frame 4 gives physics, suffix 200 and index 204.
		switch (ptype) 
		{
			case 0: // Solids
				if (getphysics==0) { suffix = from%2==1?10:0; }
				else if (getphysics==1) { suffix = 20; }
				break;
				
			case 1: // Powders
				if (getphysics==0) { suffix = from%2==1?10:0; }
				else if (getphysics==1) { suffix = 20; }
				break;

			case 2: // Liquids
				if (getphysics==0) { suffix = 30; if (from==0 && to==3) {suffix+=10;} else if (from==3 && to==2) {suffix+=10;} else if (from==1 && to==0) {suffix+=10;} else if (from==2 && to==1) {suffix+=10;} }
				else if (getphysics==1) { suffix += 50; }
				break;	

			case 3: // Gasses
				if (getphysics==0) 
				{ 
					/*
						0 = Left, 1 = Up, 2 = Right, 3 = Down
					*/
					//protect from weird emitter/acceptor shapes
					if (from==0 && to == 13) {from=1;to=2;}
					else if (from==0 && to == 23) {from=2;to=1;}
					else if (from==3 && to == 1) {from=0;to=12;}
					else if (from==3 && to == 12) {from=2;to=1;}
					else if (from==3 && to == 2) {from=1;to=2;}
					else if (from==2 && to == 13) {from=1;to=2;}
					else if (from==2 && to == 3) {from=0;to=12;}
					else if (from==1 && to == 3) {from=2;to=1;}
					else if (from==1 && to == 23) {from=0;to=12;}
					
					// Each source side owns a 30-wide range from 60; gas physics instead gets 180.
					suffix = 60 + 30*from;
					
					if (from==0)
					{
						if (to == 13) { suffix += 10; } 
						if (to == 23) { suffix += 20; }
					}
					else if (from==1)
					{ 
						if (to == 23) { suffix += 20; } 
					}
					else if (from==2)
					{
						if (to == 3) { suffix += 10; } 
						if (to == 13) { suffix += 20; }
					}
					else if (from==3)
					{
						if (to == 2) { suffix += 10; } 
						if (to == 12) { suffix += 20; }
					}
				}
				else if (getphysics==1) { suffix += 180; }
				break;

			case 4: // Explosions
				if (getphysics==0) { suffix = 190; }
				else if (getphysics==1) { suffix = 200; }
				break;

			case 5: // Fires
				if (getphysics==0) { suffix = 210; }
				else if (getphysics==1) { suffix = 220; }
				break;
				
			case 6: // Powders
				if (getphysics==0) { suffix = from%2==1?10:0; }
				else if (getphysics==1) { suffix = 20; }
				break;
		}
	
		// Rejects indices past the 230-slot caches.
		if (suffix+frame>=230)
		{
			return null; // unrecognized case
		}
		
		// Fluid 1 is water, 3 is waste and 8 is gas; any other id returns null.
		if (fluid==1)
		{
			if(wtomb2[suffix+frame]==null)
			{
				wtomb2[suffix+frame] = Resources.Load("FWater/" + wtomb[suffix+frame]) as Texture2D;
			}
			return wtomb2[suffix+frame];
		}
		else if (fluid==3)
		{
			if(btomb2[suffix+frame]==null)
			{
				btomb2[suffix+frame] = Resources.Load("FWaste/" + btomb[suffix+frame]) as Texture2D;
			}
			return btomb2[suffix+frame];
		}
		else if (fluid==8)
		{
			if(mtomb2[suffix+frame]==null)
			{
				mtomb2[suffix+frame] = Resources.Load("FGas/" + mtomb[suffix+frame]) as Texture2D;
			}
			return mtomb2[suffix+frame];
		}
	
		return null;
	}
}
