/*
 * Keeps a TextMeshPro label readable by switching to whichever loaded font asset lacks the fewest
 * characters of its current text. Start chooses a default font through a localized lookup keyed by
 * the label's font name and loads a fixed list of extra fonts from Fonts/{name}/{name}. Update
 * then polls the text and reruns the choice whenever it changes.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using LanviMex.Utils;
using TMPro;

[RequireComponent(typeof(TextMeshPro))]
public class FontAutopick : MonoBehaviour
{
	private static string[] _fontsNames = {"Ahkio-Bold", "TypeType - TTMasters-Black"};
	private TMP_FontAsset _defaultFont;
	private Material _defaultMaterial;
	private string _text;
	private Dictionary<string, TMP_FontAsset> _fonts;
	private TextMeshPro _tmp { get { return GetComponent<TextMeshPro>(); } }

	void Start ()
	{
		// Path.GetFileName keeps only the last path segment of the localized value.
		string defaultFontName = Path.GetFileName(LocalizationUtil.getLocalizedString(_tmp.font.name, _tmp.font.name));
		_defaultFont = (_tmp.font.name == defaultFontName) ? _tmp.font : loadFont(defaultFontName);
		_defaultMaterial = (_tmp.font.name == defaultFontName) ? _tmp.fontSharedMaterial : loadFontMaterial(defaultFontName, _tmp.fontSharedMaterial.name);
		// If either the font or the material fails to load, the label's current font and material
		// become the default.
		if(_defaultFont == null || _defaultMaterial == null)
		{
			_defaultFont = _tmp.font;
			_defaultMaterial = _tmp.fontSharedMaterial;
		}
		_fonts = new Dictionary<string, TMP_FontAsset>();
		_fonts.Add(_defaultFont.name, _defaultFont);
		TMP_FontAsset font = null;
		foreach(string name in _fontsNames)
		{
			// Dictionary.Add throws on a repeated key, so a name already present, such as the
			// default font, is skipped; fonts that fail to load are left out.
			if(_fonts.ContainsKey(name))
			   continue;
			font = loadFont(name);
			if(font != null)
				_fonts.Add(name, font);
		}
		OnTextUpdate();
	}

	void Update ()
	{
		if(_tmp == null)
		   return;

		if(_tmp.text != _text)
			OnTextUpdate();
	}

	private void OnTextUpdate()
	{
		_text = _tmp.text;
		if(_text == null)
			return;
		
		// The default font is restored as soon as it covers every character.
		if(_defaultFont != _tmp.font && fontMisses(_defaultFont, _text) == 0)
		{
			_tmp.font = _defaultFont;
			_tmp.font.material = _defaultMaterial;
			return;
		}

		int bestMiss = fontMisses(_tmp.font, _text);
		if(bestMiss == 0)
			return;
		
		int currentMiss = 0;
		TMP_FontAsset font = null;
		foreach(KeyValuePair<string, TMP_FontAsset> kv in _fonts)
		{
			if(kv.Value == _tmp.font)
				continue;
			currentMiss = fontMisses(kv.Value, _text);
			// A strict less-than keeps the current choice on ties, so the font switches only when
			// another one lacks fewer characters.
			if(currentMiss < bestMiss)
			{
				bestMiss = currentMiss;
				font = kv.Value;
			}
		}
		if(font != null)
		{
			_tmp.font = font;
			_tmp.font.material = loadFontMaterial(font.name, _defaultMaterial.name);
		}
	}

	private int fontMisses(TMP_FontAsset font, string text)
	{
		int misses = 0;
		foreach(char c in text)
		{
			// Each occurrence counts, so the text "aa" with 'a' missing counts 2.
			if(font.characterDictionary.ContainsKey(c) == false)
				misses++;
		}
		return misses;
	}

	private TMP_FontAsset loadFont(string name)
	{
		return ResourceCache.Load<TMP_FontAsset>(string.Format("Fonts/{0}/{1}", name, name));
	}

	private Material loadFontMaterial(string font, string material)
	{
		return ResourceCache.Load<Material>(string.Format("Fonts/{0}/{1}", font, material));
	}
}
