/*
 * Pools GameObjects instantiated from Resources prefabs, keyed by resource name. getMesh reuses a
 * pooled instance or instantiates a new one and records its name. releaseMesh deactivates the
 * object and returns it to the list for that name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MeshPool : MonoBehaviour
{
	Hashtable resourceLookup;
	Hashtable hashtable;
	Dictionary<GameObject, string> reservedMeshes;
	
	
	public MeshPool()
	{
		resourceLookup = new Hashtable();
		hashtable = new Hashtable();
		reservedMeshes = new Dictionary<GameObject, string>();
	}
	
	void reserveMesh(GameObject mesh, string name)
	{
		reservedMeshes[mesh] = name;
	}
	
	/// <summary>
	/// Caches whatever was loaded under meshName, including the defaultName fallback, so a missing
	/// mesh is reported and loaded only once.
	/// </summary>
	public Object getMeshResource(string meshName, string defaultName)
	{
		if(!resourceLookup.Contains(meshName))
		{
			Object p = Resources.Load(meshName);
			if(p == null)
			{
				Debug.Log("Mesh missing: " + meshName);
				p = Resources.Load(defaultName);
			}
			resourceLookup[meshName] = p;
		}
		
		return (Object)resourceLookup[meshName];
	}
	
	List<GameObject> getMeshList(string name)
	{
		List<GameObject> list;
		if(hashtable.Contains(name))
		{
			list = (List<GameObject>)hashtable[name];
		}
		else
		{
			list = new List<GameObject>();
			hashtable[name] = list;
		}
		return list;
	}
	
	public GameObject getMesh(string name, string defaultName)
	{
		List<GameObject> list = getMeshList(name);
		
		GameObject result;
		while(list.Count > 0)
		{
			result = (GameObject)list[0];
			list.RemoveAt(0);
			
			// Pooled objects destroyed elsewhere compare equal to null and are dropped here.
			if(result != null)
			{
				result.SetActive(true);
				reserveMesh(result, name);
				return result;
			}
		}
		
		Object prefab = Resources.Load(name);
		if(prefab == null)
		{
			Debug.Log("Mesh missing: " + name);
			prefab = Resources.Load(defaultName);
		}
		result =(GameObject)GameObject.Instantiate(prefab);
		reserveMesh(result, name);
		
		return result;
	}
	
	/// <summary>
	/// The object must have come from getMesh; otherwise the reservedMeshes lookup throws.
	/// </summary>
	public void releaseMesh(GameObject mesh)
	{
		mesh.gameObject.SetActive(false);
		string key = reservedMeshes[mesh];
		reservedMeshes.Remove(mesh);
		List<GameObject> list = getMeshList(key);
		list.Add(mesh);
	}
	
	/// <summary>
	/// Sets local position, scale and rotation back to zero, one and identity, since pooled objects
	/// keep these from their last use.
	/// </summary>
	public static void resetMesh(GameObject mesh)
	{
		mesh.transform.localPosition = Vector3.zero;
		mesh.transform.localScale = Vector3.one;
		mesh.transform.localRotation = Quaternion.identity;
	}
}
