/*
 * Stands in for a prefab: LoadPrefab instantiates it, copies this object's name (unless Name is
 * set), parent, local transform, layer and tag onto the instance, then destroys the placeholder.
 * AutoLoad does this during Awake.
 */
using LanviMex.Utils;
using UnityEngine;

public class PrefabProxy : MonoBehaviour
{
	public GameObject Prefab;
	public bool AutoLoad;
	public string Name = string.Empty;

	private void Awake()
	{
		if (AutoLoad)
		{
			LoadPrefab ();
		}
	}

	public GameObject LoadPrefab()
	{
		var instance = Instantiate (Prefab);

		instance.name = (Name == string.Empty) ? this.transform.name : Name;

		// Setting the parent first makes the copied local values relative to the placeholder's
		// parent.
		instance.transform.parent = this.transform.parent;
		instance.transform.localScale = this.transform.localScale;
		instance.transform.localPosition = this.transform.localPosition;
		instance.transform.localRotation = this.transform.localRotation;

		ScreenUtil.SetLayer(instance, this.gameObject.layer);
		instance.tag = this.gameObject.tag;

		Destroy (this.gameObject);

		return instance;
	}
}
