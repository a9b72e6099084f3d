// Stand-in for 2D Toolkit's sprite collection and sprite definition: a named list of sprites; no texture data.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteCollectionData : Object
{
	public List<tk2dSpriteDefinition> spriteDefinitions = new List<tk2dSpriteDefinition>();

	public int GetSpriteIdByName(string name, int defaultValue)
	{
		int found = spriteDefinitions.FindIndex(d => d.name == name);
		return found >= 0 ? found : defaultValue;
	}
}

public class tk2dSpriteDefinition
{
	public string name;
}
