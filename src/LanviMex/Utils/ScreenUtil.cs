/*
 * Extension helpers for a Unity scene: scaling and converting screen coordinates, raycast picking,
 * recursive layer and sorting changes over a transform hierarchy, tk2d sprite selection with
 * optional asset-bundle loading, Spine playback, shader swaps and a countdown label. The recursive
 * helpers walk obj.transform depth-first. SetShader reads and writes the static customMaterials
 * cache, which keeps growing until ClearCustomMaterials empties it. The bundle-aware SetSprite
 * overloads stamp bundleID and spriteName on the sprite before an asynchronous load, so a late
 * callback can tell that a newer request has replaced it.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Synodex;
using TMPro;
using Spine;
using DarkTonic.MasterAudio;

namespace LanviMex.Utils
{
	public static class ScreenUtil
	{
		/// <summary>
		/// Keyed by shader name; each inner map takes a source material to the material to use for
		/// that shader. SetShader fills both directions, so switching back to the previous shader
		/// finds the earlier material instead of cloning again.
		/// </summary>
		static Dictionary<string, Dictionary<Material, Material>> customMaterials = new Dictionary<string, Dictionary<Material, Material>>();
		/// <summary>
		/// Reference resolution that the one-argument ScaleCoords scales from.
		/// </summary>
		public static Vector2 NATIVE_RESOLUTION = new Vector2(1024f, 768f);


		public static Vector2 ScaleCoords(this Vector2 coords)
		{
			return ScaleCoords(coords, NATIVE_RESOLUTION, new Vector2(Screen.width, Screen.height), false, false);
		}

		public static Vector2 ScaleCoords(this Vector2 coords, Vector2 origSize, Vector2 scaledSize, bool invertX, bool invertY)
		{
			Vector2 res = coords;

			// Per-axis ratios: 1024x768 scaled to 2048x1536 gives 2 and 2, so (100, 50) becomes
			// (200, 100). An origSize component of zero gives infinity or NaN.
			float rW = scaledSize.x / origSize.x;
			float rH = scaledSize.y / origSize.y;

			res.x = coords.x * rW;
			res.y = coords.y * rH;

			// Inversion measures from the far edge of the scaled area: with scaledSize.x 2048, x
			// 200 becomes 1848.
			if (invertX) res.x = scaledSize.x - res.x;
			if (invertY) res.y = scaledSize.y - res.y;

			return res;
		}

		/// <summary>
		/// The break is checked before a word is appended, so a line can overrun the limit by one
		/// word. Spaces are not counted, and every word, including the last, gets a trailing space.
		/// </summary>
		public static string FormatToWidth(this string source, float charWidth, float lineWidth)
		{
			if (string.IsNullOrEmpty(source))
				return string.Empty;
			
			// E.g. charWidth 10 and lineWidth 55 give 5; for "aaa bbb ccc", l reaches 6 after
			// "bbb", so the output is "aaa bbb \nccc ".
			int charsInLine = Mathf.FloorToInt(lineWidth / charWidth);

			string[] words = source.Split(" ".ToCharArray());
			string res = string.Empty;
			int l = 0;
			for (int i = 0; i < words.Length; i++)
			{
				if (l >= charsInLine)
				{
					res += "\n";
					l = 0;
				}
				res += words[i].Trim() + " ";
				l += words[i].Trim().Length;
			}

			return res;
		}
			
		public static Vector3 ToWholeVector(this Vector3 position)
		{
			return new Vector3(Mathf.RoundToInt(position.x),
				Mathf.RoundToInt(position.y),
				Mathf.RoundToInt(position.z)
			);
		}


		/// <summary>
		/// Sets the layer on obj and every descendant, depth-first, like SetLayer with withChildren
		/// true.
		/// </summary>
		public static void ChangeLayerWithChildren(GameObject obj, int layer)
		{
			obj.layer = layer;

			foreach(Transform child in obj.transform)
			{
				ChangeLayerWithChildren(child.gameObject, layer);
			}
		}

		/// <summary>
		/// Returns the T on the nearest hit collider that has one, or null if none does; the camera
		/// defaults to Camera.main.
		/// </summary>
		public static T PickComponent<T>(Vector2 screenPos, Camera camera = null, bool topHit = false) where T : MonoBehaviour
		{
			if(camera == null)
			{
				camera = UnityEngine.Camera.main;
			}

			// find the topmost element that was hit
			Ray ray = camera.ScreenPointToRay(screenPos);
			RaycastHit[] raycastAll = Physics.RaycastAll(ray, float.PositiveInfinity);
			int i = 0;
			T clickTarget = null;
			T res = null;
			float distance = -1f;
			// RaycastAll results are not ordered by distance, so the loop keeps the smallest
			// distance among hits that carry T; -1 means nothing has been found yet.
			for (; i < raycastAll.Length; i++) 
			{
				RaycastHit raycastHit = raycastAll[i];
				clickTarget = raycastHit.collider.GetComponent<T>();
				if (clickTarget != null) {
					if(distance < 0 || distance > raycastHit.distance) {
						res = clickTarget;
						distance = raycastHit.distance;
					}
				}

				// With topHit, only the first array entry is examined, which is not necessarily
				// the nearest hit.
				if(topHit) break;
			}

			return res;
		}

		/// <summary>
		/// True only if a hit collider belongs to container itself; colliders on its children do
		/// not count.
		/// </summary>
		public static bool IsOverContainer(this GameObject container, Vector2 screenPos, bool topHit = false, Camera camera = null)
		{
			if(camera == null)
			{
				camera = UnityEngine.Camera.main;
			}

			// find the topmost element that was hit
			Ray ray = camera.ScreenPointToRay(screenPos);
			RaycastHit[] raycastAll = Physics.RaycastAll(ray, float.PositiveInfinity);

			for (int i = 0; i < raycastAll.Length; i++) 
			{
				// topHit limits the check to index 0 of the unordered hit array.
				if(topHit && i > 0) break;

				RaycastHit raycastHit = raycastAll[i];
				if(raycastHit.collider.gameObject == container)
				{
					return true;
				}
			}

			return false;
		}

		public static Vector3 ToWorldPos(this Vector2 screenPos, float z = 0)
		{
			// convert the stage click to a world space based on the screen plane
			Ray ray = UnityEngine.Camera.main.ScreenPointToRay(screenPos);
			// Solves origin.z + t * direction.z = z for t: origin z -10, direction z 1 and target
			// 0 give t = 10. A ray with direction.z 0 divides by zero.
			float atan = -(ray.origin.z - z) / ray.direction.z;
			Vector3 hitPos = ray.GetPoint(atan);
			
			return hitPos;
		}

		/// <summary>
		/// Camera choice goes from the argument, to the tk2d UI camera for the object, to
		/// Camera.main.
		/// </summary>
		public static Vector3 ScreenToLocalPos(this Transform obj, Vector2 screenPos, Camera camera = null)
		{
			if(camera == null)
			{
				camera = tk2dUIManager.Instance.GetUICameraForControl(obj.gameObject);
			}

			if(camera == null)
			{
				camera = UnityEngine.Camera.main;
			}
			
			// The point is taken at obj's straight-line distance from the camera along the ray, so
			// it lies on a sphere around the camera rather than on a plane through obj.
			float distance = Vector3.Distance(camera.transform.position, obj.position);

			Ray ray = camera.ScreenPointToRay(screenPos);
			Vector3 hitPos = ray.GetPoint(distance);
			
			return obj.InverseTransformPoint(hitPos);

		}

		public static void SetLayer(this GameObject obj, string layerName, bool withChildren = false)
		{
			int layerID = LayerMask.NameToLayer(layerName);
			SetLayer(obj, layerID, withChildren);
		}
		public static void SetLayer(this GameObject obj, int layerID, bool withChildren = false)
		{
			obj.layer = layerID;

			if(withChildren)
			{
				foreach(Transform child in obj.transform)
				{
					SetLayer(child.gameObject, layerID, withChildren);
				}
			}
		}


		/// <summary>
		/// Shows or hides the children only, so the object's own scripts keep running.
		/// </summary>
		public static void SetChildrenActive(this Transform obj, bool active)
		{
			// Only direct children are toggled; deeper descendants keep their own active flag.
			foreach(Transform child in obj)
			{
				child.gameObject.SetActive(active);
			}
		}

		/// <summary>
		/// A Renderer takes priority and gets the layer by name; only without one is a TextMeshPro
		/// given the layer by ID. Objects with neither are skipped, but their children still
		/// recurse when withChildren is set.
		/// </summary>
		public static void SetSortingLayer(this GameObject obj, string layerName, bool withChildren = false)
		{
			if(obj.GetComponent<Renderer>() != null)
			{
				obj.GetComponent<Renderer>().sortingLayerName = layerName;
			}
			else if(obj.GetComponent<TextMeshPro>() != null)
			{
				obj.GetComponent<TextMeshPro>().sortingLayerID = SortingLayer.NameToID(layerName);
			}

			if(withChildren)
			{
				foreach(Transform child in obj.transform)
				{
					SetSortingLayer(child.gameObject, layerName, withChildren);
				}
			}
		}

		/// <summary>
		/// Checks the object itself, then its children depth-first, then falls back to def.
		/// Children are queried with def null, so a subtree without any renderer reports null and
		/// the search moves to the next sibling.
		/// </summary>
		public static string GetSortingLayer(this GameObject obj, string def = "Default")
		{
			if(obj.GetComponent<Renderer>() != null)
			{
				return obj.GetComponent<Renderer>().sortingLayerName;
			}
			else if(obj.GetComponent<TextMeshPro>() != null)
			{
				return SortingLayer.IDToName(obj.GetComponent<TextMeshPro>().sortingLayerID);
			}

			string s;
			foreach(Transform child in obj.transform)
			{
				s = GetSortingLayer(child.gameObject, null);
				if(s != null) return s;
			}

			return def;
		}

		/// <summary>
		/// Returns the last order assigned so numbering can continue. With incrementChildren, order
		/// 5 and two leaf children: the first child gets 6 and the second gets 7, and 7 is
		/// returned.
		/// </summary>
		public static int SetSortingOrder(this GameObject obj, int order, bool withChildren = false, bool incrementChildren = false)
		{
			if(obj.GetComponent<Renderer>() != null)
			{
				obj.GetComponent<Renderer>().sortingOrder = order;
			}
			else if(obj.GetComponent<TextMeshPro>() != null)
			{
				obj.GetComponent<TextMeshPro>().sortingOrder = order;
			}
			int last = order;
			if(withChildren)
			{
				foreach(Transform child in obj.transform)
				{
					if(incrementChildren)
					{
						last += 1;
					}
					last = SetSortingOrder(child.gameObject, last, withChildren, incrementChildren);
				}
			}

			return last;
		}

		/// <summary>
		/// The fallback name is not checked against the collection.
		/// </summary>
		public static void SetSprite(this tk2dBaseSprite obj, string spriteName, string defaultSpriteName)
		{
			bool hasSprite = obj.Collection.GetSpriteIdByName(spriteName, -1) != -1;
			obj.SetSprite(hasSprite ? spriteName : defaultSpriteName);
		}

		/// <summary>
		/// The first name found in the current collection wins; if none is found, the sprite is
		/// unchanged.
		/// </summary>
		public static void SetSprite(this tk2dBaseSprite obj, List<string> spriteNames)
		{
			for(int i = 0; i < spriteNames.Count; ++i)
			{
				bool hasSprite = obj.Collection.GetSpriteIdByName(spriteNames[i], -1) != -1;
				if(hasSprite)
				{
					obj.SetSprite(spriteNames[i]);
					break;
				}
			}
		}

		public static void SetSprite(this tk2dBaseSprite obj, string spriteName, int bundleID, string spriteCollection, Action<tk2dBaseSprite> callback = null)
		{
			// Regular sprite
			if(bundleID == 0)
			{
				if(obj.Collection.GetSpriteIdByName(spriteName, -1) != -1)
				{
					obj.SetSprite(spriteName);
				}

				if(callback != null) callback(obj);
			}
			// External
			else
			{
				if(!Managers.Assets.isBundleLoaded(bundleID))
				{
					Managers.Assets.loadBundle(bundleID);
				}

				// Stamps this request on the sprite so the load callback can ignore results that a
				// later call has superseded.
				obj.bundleID = bundleID;
				obj.spriteName = spriteName;
				Managers.Assets.loadAsset<tk2dSpriteCollectionData>(spriteCollection, bundleID, (string name, tk2dSpriteCollectionData collection) => {
					// Unity's overloaded equality makes a destroyed sprite compare equal to null
					// here. A superseded request skips the callback, but a missing collection
					// still invokes it.
					if(obj == null || (obj.bundleID != bundleID || obj.spriteName != spriteName)) {
						return;
					}

					if(collection != null && collection.GetSpriteIdByName(spriteName, -1) != -1)
					{
						obj.SetSprite(collection, spriteName);
					}
					if(callback != null) callback(obj);
				});
			}
		}

		public static void SetSprite(this tk2dBaseSprite obj, List<string> spriteNames, int bundleID, string spriteCollection, Action<tk2dBaseSprite> callback = null)
		{
			// Regular sprite
			if(bundleID == 0)
			{
				foreach(var sprite in spriteNames)
				{
					if(obj.Collection.GetSpriteIdByName(sprite, -1) != -1)
					{
						obj.SetSprite(sprite);
						break;
					}
				}

				if(callback != null) callback(obj);
			}
			// External
			else
			{
				if(!Managers.Assets.isBundleLoaded(bundleID))
				{
					Managers.Assets.loadBundle(bundleID);
				}

				obj.bundleID = bundleID;
				// The first name is the request stamp, so the bundle branch needs a non-empty
				// list; an empty one throws here.
				obj.spriteName = spriteNames[0];
				Managers.Assets.loadAsset<tk2dSpriteCollectionData>(spriteCollection, bundleID, (string name, tk2dSpriteCollectionData collection) => {
					if(obj == null || (obj.bundleID != bundleID || obj.spriteName != spriteNames[0])) {
						return;
					}

					// Names are tried in order, and only the first one present is applied.
					foreach(var sprite in spriteNames)
					{
						if(collection != null && collection.GetSpriteIdByName(sprite, -1) != -1)
						{
							obj.SetSprite(collection, sprite);
							break;
						}
					}
					if(callback != null) callback(obj);
				});
			}
		}

		/// <summary>
		/// A coroutine that has to be started with StartCoroutine. The 1x1 texture is resized by
		/// LoadImageIntoTexture, and the sprite pivots at its center.
		/// </summary>
		public static IEnumerator WWWDownloadImage(this SpriteRenderer image, string url, Action callback = null)
		{
			var texture = new Texture2D(1, 1);
			var www = new WWW(url);
			yield return www;
			www.LoadImageIntoTexture(texture);
			var sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			image.sprite = sprite;
			image.color = Color.white;
			if(callback != null) callback();
			
		}

		public static IEnumerator Play(this SkeletonAnimation obj, string animName = null, int trackIndex = 0)
		{
			// Falls back to the object's AnimationName when the name is null or missing from the
			// skeleton data; the animation is played once, not looped, and the coroutine waits
			// until it completes.
			if(animName == null || !obj.state.HasAnimation(animName))
			{
				animName = obj.AnimationName;
			}
			var animTracker = obj.state.SetAnimation(trackIndex, animName, false);
			yield return new WaitForSpineAnimationComplete(animTracker);
		}

		public static void ClearCustomMaterials()
		{
			// Only drops the cache references; the cached materials are not destroyed here.
			customMaterials.Clear();
		}

		public static void SetGreyShader(this Renderer renderer)
		{
			SetShader(renderer, "tk2d/BlendVertexColor_greyscale");
		}

		public static void SetAdditiveShader(this Renderer renderer)
		{
			SetShader(renderer, "tk2d/AdditiveVertexColor2");
		}

		public static void SetBlendShader(this Renderer renderer)
		{
			SetShader(renderer, "tk2d/BlendVertexColor");
		}

		/// <summary>
		/// No-op if the renderer has no material or already uses shaderName. Otherwise it swaps in
		/// a cached or newly cloned material with that shader and records the reverse mapping under
		/// the old shader's key.
		/// </summary>
		public static void SetShader(this Renderer renderer, string shaderName)
		{
			if(renderer.sharedMaterial == null) 
			{
				Debug.LogWarning("Can't set shader: missing material in " + renderer.gameObject.name);
				return;
			}
			if(renderer.sharedMaterial.shader.name == shaderName) return;
			string oldKey = renderer.sharedMaterial.shader.name;
			if(!customMaterials.ContainsKey(oldKey))
			{
				customMaterials.Add(oldKey, new Dictionary<Material, Material>());
			}
			if(!customMaterials.ContainsKey(shaderName))
			{
				customMaterials.Add(shaderName, new Dictionary<Material, Material>());
			}
			Material newMat;
			if(customMaterials[shaderName].ContainsKey(renderer.sharedMaterial))
			{
				newMat = customMaterials[shaderName][renderer.sharedMaterial];
			}
			else
			{
				newMat = UnityEngine.Object.Instantiate(renderer.sharedMaterial);
				newMat.shader = Shader.Find(shaderName);
				customMaterials[shaderName][renderer.sharedMaterial] = newMat;
			}
			// Reverse entry: a later switch back to the old shader maps newMat to the original
			// shared material, with no new clone.
			if(!customMaterials[oldKey].ContainsKey(newMat))
			{
				customMaterials[oldKey][newMat] = renderer.sharedMaterial;
			}
			renderer.material = newMat;
		}

		/// <summary>
		/// timeRemaining is in seconds.
		/// </summary>
		public static void ShowCountdown(this TextMeshPro TimerText, long timeRemaining, string expiredText = "", string prefix = "", bool longFormat = true, bool useColor = true)
		{
			if(timeRemaining <= 0)
			{
				TimerText.color = (useColor ? Color.red : Color.white);
				TimerText.text = expiredText;
			}
			else
			{
				TimeSpan span = TimeSpan.FromSeconds(timeRemaining);
				if(span.Days == 0 && span.Hours == 0 && span.Minutes == 0 && span.Seconds == 0)
				{
					TimerText.text = expiredText;
				}
				else
				{
					// Format time remaining    
					if(span.Days > 0)
					{
						// E.g. 90000 seconds is 1 day 1 hour, which gives "1d 1h left", or "1d 1h"
						// in short form; 3725 seconds gives "01:02:05".
						string timeFormat = longFormat ? "{0}d {1}h left" : "{0}d {1}h";
						TimerText.text = string.Format(timeFormat, span.Days, span.Hours);
					}
					else
					{
						TimerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
					}

					TimerText.text = string.IsNullOrEmpty(prefix) ? TimerText.text : prefix + " " + TimerText.text;
				}
				
				// Under 2 hours is red and 2 to under 12 hours is yellow, both white when useColor
				// is false; 12 hours or more is always white. E.g. 3725 seconds shows red.
				if(span.Days < 1 && span.Hours < 12)
				{
					if(span.Hours < 2)
					{
						TimerText.color = (useColor ? Color.red : Color.white);
					}
					else
					{
						TimerText.color = (useColor ? Color.yellow : Color.white); 
					}
				}
				else
				{
					TimerText.color = Color.white;
				}
			}
		}
	}
}
