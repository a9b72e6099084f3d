/*
 * Caches Sprite assets by name, from Resources spritesheets and from asset bundles, and hands them
 * to Unity UI Images, SpriteRenderers and tk2d sprites. Startup creates the caches and preloads
 * four sheets, and LoadSpriteSheet fills both spritesByName and spritesInSpritesheet, which
 * UnloadSpriteSheet reverses per sheet. LoadSprite and LoadSpriteCollection answer from their
 * caches at once, or else ask Managers.Assets to load the bundle and asset and cache the result
 * inside the completion delegate. The Image and SpriteRenderer overloads of LoadSpriteFromBundle
 * show a placeholder first and then swap in the loaded sprite, while the tk2d overload uses the
 * placeholder only when the collection lacks the sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Synodex;
using static Synodex.AssetBundleWrapper;
public class SpriteManager : GameManager
{
	//Dictionary matching all Sprite names
	Dictionary<string, Sprite> spritesByName;

	//Dictionary matching all Sprite names matched with their corresponding Spritesheet names
	Dictionary<string, Sprite[]> spritesInSpritesheet;

	/// <summary>
	/// Caches tk2d collections loaded through LoadSpriteCollection, keyed by the asset name the
	/// loader reports back.
	/// </summary>
	Dictionary<string, tk2dSpriteCollectionData> spriteCollectionsByName;

	#region GameManager Interface methods
	public override void Startup ()
	{
		// The caches are created before any sheet loads, since LoadSpriteSheet reads and writes
		// them.
		spritesByName = new Dictionary<string, Sprite>();
		spritesInSpritesheet = new Dictionary<string, Sprite[]>();
		spriteCollectionsByName =  new Dictionary<string, tk2dSpriteCollectionData>();

		//Load Sprite sheets to memory
		//Will create two Dictionaries: spritesByName and spritesInSpritesheet
		Managers.Sprite.LoadSpriteSheet("StarCards1");
		Managers.Sprite.LoadSpriteSheet("CardPieces1");
		Managers.Sprite.LoadSpriteSheet("CardFramePieces1");
		Managers.Sprite.LoadSpriteSheet("UI1");

		_status = TManagerStatus.Started;
	}

	public override void Shutdown ()
	{
		_status = TManagerStatus.Shutdown;
	}
	#endregion GameManager Interface methods


	#region Public methods
	/// <summary>
	/// Load a Spritesheet to memory
	/// </summary>
	/// <param name="spritesheet">Sprite Name</param>
	public void LoadSpriteSheet(string spritesheet)
	{
		// A sheet already recorded is skipped, so repeated calls never reload it.
		if(spritesInSpritesheet.ContainsKey(spritesheet)){
			return;
		}

		// Loads every Sprite under Resources/Sprites/<sheet>, e.g. "UI1" reads "Sprites/UI1"; the
		// array is stored even when empty, which still marks the sheet as loaded.
		Sprite[] sprites = Resources.LoadAll<Sprite>("Sprites/" + spritesheet);
		spritesInSpritesheet[spritesheet] = sprites;

		for(int i = 0; i < sprites.Length; i++){
			// Names are global across sheets: a name present in two sheets maps to the sprite from
			// the sheet loaded last.
			spritesByName[sprites[i].name] = sprites[i];
		}
	}


	/// <summary>
	/// Unloads the sprite sheet from memory.
	/// </summary>
	/// <param name="spritesheet">Spritesheet name</param>
	public void UnloadSpriteSheet(string spritesheet)
	{
		if(!spritesInSpritesheet.ContainsKey(spritesheet)){
			return;
		}

		// Each sprite of this sheet is removed from the name index and released before the sheet
		// entry itself is dropped.
		Sprite[] sprites = spritesInSpritesheet[spritesheet];
		for(int i = 0; i < sprites.Length; i++){
			spritesByName.Remove(sprites[i].name);
			Resources.UnloadAsset(sprites[i]);
		}

		spritesInSpritesheet.Remove(spritesheet);
	}

	public void UnloadAllSpriteSheets()
	{
		// Iterates the name index rather than the sheets, so sprites cached by LoadSprite from
		// bundles are released here as well.
		foreach (string key in spritesByName.Keys) {
			Resources.UnloadAsset(spritesByName[key]);
		}
		spritesByName.Clear();
		spritesInSpritesheet.Clear();
	}

	public void LoadSprite(string spriteName, int bundleID, Action<Sprite> callback)
	{
		// A cache hit invokes the callback synchronously; otherwise the callback runs whenever
		// Managers.Assets delivers the asset.
		if (spritesByName.ContainsKey(spriteName)) {
			callback(spritesByName[spriteName]);
		} else {
			if (Managers.Assets.isBundleLoaded(bundleID) == false) {
				Managers.Assets.loadBundle(bundleID);
			}
			Managers.Assets.loadAsset<Sprite>(spriteName, bundleID, delegate(string name, Sprite asset) {
				// The asset is cached under the name the loader passes back, so the next request
				// for that name is a cache hit.
				spritesByName[name] = asset;
				callback(asset);
			});
		}
	}

	public void LoadSpriteFromBundle(Image image, string spriteName, int bundleID, string placeholderName = null, System.Action<Image, bool> callback = null)
	{
		// With no placeholder name, getSpriteByName receives two nulls and returns null, so the
		// image shows no sprite until the load completes.
		image.sprite = getSpriteByName(placeholderName);
		LoadSprite(spriteName, bundleID, delegate(Sprite sprite) {
			// The image is checked again because it may have been destroyed while the asset
			// loaded; the callback's bool is true only when the sprite was actually applied.
			if (sprite != null && image != null) {
				image.sprite = sprite;
			}

			if (callback != null) {
				callback(image, sprite != null && image != null);
			}
		});
	}

	public void LoadSpriteFromBundle(SpriteRenderer image, string spriteName, int bundleID, string placeholderName = null, System.Action<SpriteRenderer, bool> callback = null)
	{
		image.sprite = getSpriteByName(placeholderName);
		LoadSprite(spriteName, bundleID, delegate(Sprite sprite) {
			if (sprite != null && image != null) {
				image.sprite = sprite;
			}

			if (callback != null) {
				callback(image, sprite != null && image != null);
			}
		});
	}

	public void LoadSpriteCollection(string collectionName, int bundleID, Action<tk2dSpriteCollectionData> callback)
	{
		if (spriteCollectionsByName.ContainsKey(collectionName)) {
			callback(spriteCollectionsByName[collectionName]);
		} else {
			if (Managers.Assets.isBundleLoaded(bundleID) == false) {
				Managers.Assets.loadBundle(bundleID);
			}
			Managers.Assets.loadAsset<tk2dSpriteCollectionData>(collectionName, bundleID, delegate(string name, tk2dSpriteCollectionData asset) {
				spriteCollectionsByName[name] = asset;
				callback(asset);
			});
		}
	}

	public void LoadSpriteFromBundle(tk2dSprite image, string collectionName, string spriteName, int bundleID, string placeholderName = null, System.Action<tk2dSprite, bool> callback = null)
	{
		LoadSpriteCollection(collectionName, bundleID, delegate(tk2dSpriteCollectionData collection) {
			bool success = false;
			if (collection != null && image != null) {
				// GetSpriteIdByName returns the supplied fallback -1 when the name is absent,
				// which marks failure.
				success = collection.GetSpriteIdByName(spriteName, -1) != -1;
				if (success) {
					image.SetSprite(collection, spriteName);
				} else {
					// The placeholder is looked up in the image's current collection, not the
					// loaded one, and applied by name within that collection.
					success = image.Collection.GetSpriteIdByName(placeholderName, -1) != -1;
					if (success) {
						image.SetSprite(placeholderName);
					}
				}
			}
			
			// The callback runs in every case, receiving false when the collection or image is
			// null or neither name exists.
			if (callback != null) {
				callback(image, success);
			}
		});
	}

	/// <summary>
	/// Get a sprite by its name
	/// </summary>
	/// <returns>'s Sprite.</returns>
	/// <param name="imageName">Sprite name.</param>
	public Sprite getSpriteByName(string imageName, string placeholderImageName = null){

		// Both names null yields null.
		if(imageName == null && placeholderImageName == null){
			return null;
		}

		// Without a placeholder, a missing name returns null, e.g. getSpriteByName("X") with no
		// "X" loaded gives null.
		if(placeholderImageName == string.Empty || placeholderImageName == null){
			return spritesByName.ContainsKey(imageName) ? spritesByName[imageName] : null;
		}
		else{
			// With a placeholder, a missing name falls back to the placeholder's entry, which must
			// already be loaded or the dictionary indexer throws KeyNotFoundException.
			return isValidImage(imageName) ? spritesByName[imageName] : spritesByName[placeholderImageName];
		}

	}

	public bool isValidImage(string imageName)
	{
		return spritesByName.ContainsKey(imageName);
	}
	#endregion Public methods
}
