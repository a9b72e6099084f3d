// Stand-in for TextMesh Pro's assets and settings (TMP_FontAsset, TMP_SpriteAsset, TMP_Settings): no glyph data; keeps the character set, material and default sprite asset callers read back.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
	public class TMP_FontAsset : Object
	{
		public Dictionary<int, object> characterDictionary = new Dictionary<int, object>();
		public Material material;
	}

	public class TMP_SpriteAsset : Object
	{
	}

	public static class TMP_Settings
	{
		public static TMP_SpriteAsset defaultSpriteAsset { get; set; }
	}
}
