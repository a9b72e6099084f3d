/*
 * Keeps one sorting layer name and order on a GameObject's renderers, optionally including every
 * descendant. The object and, when recursive, every descendant are recorded in two index-aligned
 * lists, one of transforms and one of the renderer kind found on each. The two property setters
 * push values through those lists. They rebuild the lists first if none exist yet or, with
 * auto-update on, when the descendant count has changed. Awake builds the lists, and initialize
 * reapplies the stored field values through the setters.
 */
using UnityEngine;
using System.Collections.Generic;

public class RecursiveSortingLayerExposer : MonoBehaviour
{
	public string SortingLayerName = "Default";	// must not contain spaces; ints are not accepted, unity bug
	public int SortingOrder = 0;
	public bool Recursive = true;
	public bool AutoUpdateTransformList = false;
	
	public enum SortingLayerObjectType
	{
		mesh,
		sprite,
		renderer,
		textmeshpro,
		unsupported
	}
	
	// we use two paralel lists since unity crashes on lists of structures
	private List<Transform> transforms;
	/// <summary>
	/// Entry i describes transforms[i]; both lists are always cleared and filled together, so their
	/// counts match.
	/// </summary>
	private List<SortingLayerObjectType> sortingLayerObjectTypes;

	public string sortingLayerName {
		get {
			return SortingLayerName;
		}
		set {
			if (transforms == null) {
				initialize ();
			} else {
				if (AutoUpdateTransformList) {
					// The recursive walk also visits inactive children, like
					// GetComponentsInChildren with includeInactive true, so the counts agree right
					// after a rebuild; adding or removing a child later makes them differ.
					if (Recursive && transform.GetComponentsInChildren<Transform> (true).Length != transforms.Count) {
						initialize ();
					}
				}
			}
			SortingLayerName = value;
			for (int i = 0; i < transforms.Count; i++) {
				if (transforms [i] != null) {
					setSortingLayerName (transforms [i], sortingLayerObjectTypes [i], SortingLayerName);
				} else {
					// An entry is null when its object was destroyed after the lists were built;
					// it is skipped until the next rebuild.
					Debug.LogWarning ("transform disappeared");
				}
			}
		}
	}
	public int sortingOrder {
		get {
			return SortingOrder;
		}
		set {
			if (transforms == null) {
				initialize ();
			} else {
				if (AutoUpdateTransformList) {
					if (Recursive && transform.GetComponentsInChildren<Transform> (true).Length != transforms.Count) {
						initialize ();
					}
				}
			}
			SortingOrder = value;
			setSortingOrder (transforms [0], sortingLayerObjectTypes [0], SortingOrder);
		}
	}
	
	void Awake ()
	{
		initialize ();
	}
	public void initialize ()
	{
		transforms = new List<Transform> ();
		sortingLayerObjectTypes = new List<SortingLayerObjectType> ();
		if (Recursive) {
			initSortingLayerObjectTypeForSelfAndChildren (transform);
		} else {
			transforms.Add (transform);
			sortingLayerObjectTypes.Add (getSortingLayerObjectType (transform));
		}
		// The lists are filled by now, so the setters skip their rebuild branch and only apply the
		// values.
		sortingLayerName = SortingLayerName;
		sortingOrder = SortingOrder;
	}
	private void initSortingLayerObjectTypeForSelfAndChildren (Transform t)
	{
		transforms.Add (t);
		sortingLayerObjectTypes.Add (getSortingLayerObjectType (t));
		for (int i = 0; i < t.childCount; i++) {
			initSortingLayerObjectTypeForSelfAndChildren (t.GetChild (i));
		}
	}
	/// <summary>
	/// The first match wins: MeshRenderer and SpriteRenderer are Renderer types and are tested
	/// before the generic case, so an object with any Renderer is never classified as textmeshpro.
	/// </summary>
	private SortingLayerObjectType getSortingLayerObjectType (Transform t)
	{
		if (t.GetComponent<MeshRenderer> () != null) {
			return SortingLayerObjectType.mesh;
		} else if (t.GetComponent<SpriteRenderer> () != null) {
			return SortingLayerObjectType.sprite;
		} else if (t.GetComponent<Renderer> () != null) {
			return SortingLayerObjectType.renderer;
		} else if (t.GetComponent<TMPro.TextMeshPro> () != null) {
			return SortingLayerObjectType.textmeshpro;
		} else {
			return SortingLayerObjectType.unsupported;
		}
	}
	private void setSortingLayerName (Transform t, SortingLayerObjectType type, string sortingLayerName)
	{
		// Unsupported entries match no case and are left unchanged.
		switch (type) {
		case SortingLayerObjectType.mesh:
			t.GetComponent<MeshRenderer> ().sortingLayerName = sortingLayerName;
			break;
		case SortingLayerObjectType.sprite:
			t.GetComponent<SpriteRenderer> ().sortingLayerName = sortingLayerName;
			break;
		case SortingLayerObjectType.textmeshpro:
			t.GetComponent<TMPro.TextMeshPro> ().sortingLayerID = SortingLayer.NameToID (sortingLayerName);
			break;
		case SortingLayerObjectType.renderer:
			t.GetComponent<Renderer> ().sortingLayerName = sortingLayerName;
			break;
		}
	}
	private void setSortingOrder (Transform t, SortingLayerObjectType type, int sortingOrder)
	{
		switch (type) {
		case SortingLayerObjectType.mesh:
			t.GetComponent<MeshRenderer> ().sortingOrder = sortingOrder;
			break;
		case SortingLayerObjectType.sprite:
			t.GetComponent<SpriteRenderer> ().sortingOrder = sortingOrder;
			break;
		case SortingLayerObjectType.textmeshpro:
			t.GetComponent<TMPro.TextMeshPro> ().sortingOrder = sortingOrder;
			break;
		case SortingLayerObjectType.renderer:
			t.GetComponent<Renderer> ().sortingOrder = sortingOrder;
			break;
		}
	}
}
