using UnityEngine;

/// <summary>
/// Single-object version: needs a MeshRenderer on this object and applies the values once in Awake.
/// </summary>
public class SortingLayerExposer : MonoBehaviour
{
	public string SortingLayerName = "Default";	// must not contain spaces; ints are not accepted, unity bug
	public int SortingOrder = 0;
	
	void Awake()
	{
		gameObject.GetComponent<MeshRenderer>().sortingLayerName = SortingLayerName;
		gameObject.GetComponent<MeshRenderer>().sortingOrder = SortingOrder;
	}
}
