/*
 * Holds a fixed pool of driver names and a shuffled copy of it. Start builds the pool and sizes
 * the copy to match. ResetDriverNames must be called after Start: it refills the copy from the
 * pool, shuffles it and sets UsedDriverNamesCounter back to 0. Nothing here advances the counter.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using UnityScript;
[Serializable]
public class DriverNameManager : MonoBehaviour
{
	public string[] DriverNames;
	public string[] UsedDriverNames;
	public int UsedDriverNamesCounter;
	public DriverNameManager()
	{
	}
	public virtual void Start()
	{
		UnityScript.Lang.Array nameArray = new UnityScript.Lang.Array(new object[]
				{
					"Brock",
					"Dusty",
					"Rex",
					"Blaze",
					"Chase",
					"Colt",
					"Dash",
					"Flint",
					"Gunner",
					"Hank",
					"Jett",
					"Knox",
					"Lance",
					"Mack",
					"Nash",
					"Otis",
					"Pike",
					"Quinn",
					"Ridge",
					"Slate",
					"Tank",
					"Axel",
					"Bodie",
					"Cruz",
					"Drake",
					"Ember",
					"Fox",
					"Grit",
					"Hawk",
					"Iris",
					"Jace",
					"Kit",
					"Lux",
					"Moss",
					"Nova",
					"Oakley",
					"Piper",
					"Rook",
					"Sable",
					"Torque",
					"Ulla",
					"Vale",
					"Wren",
					"Yara",
					"Zeke",
					"Bolt",
					"Cinder",
					"Dune"
				});
		// ToBuiltin turns the UnityScript Array into a plain string[] of the same length.
		DriverNames = (string[])nameArray.ToBuiltin(typeof(string));
		UsedDriverNames = new string[DriverNames.Length];
	}

	public virtual void ResetDriverNames()
	{
		int i = 0;
		for(; i < UsedDriverNames.Length; i++)
		{
			UsedDriverNames[i] = DriverNames[i];
		}
		UsedDriverNamesCounter = 0;
		i = 0;
		// Makes 30 swaps of two randomly chosen slots. When both indices match, the swap changes
		// nothing, so some names can end up where they started.
		for(; i < 30; i++)
		{
			// The integer form of Random.Range leaves out its upper bound, so both indices stay
			// inside the array.
			int randomIndex1 = UnityEngine.Random.Range(0, UsedDriverNames.Length);
			int randomIndex2 = UnityEngine.Random.Range(0, UsedDriverNames.Length);
			string firstName = UsedDriverNames[randomIndex1];
			string secondName = UsedDriverNames[randomIndex2];
			UsedDriverNames[randomIndex1] = secondName;
			UsedDriverNames[randomIndex2] = firstName;
		}
	}

	public virtual void Main()
	{
	}

}
