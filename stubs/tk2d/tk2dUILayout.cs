// Stand-in for 2D Toolkit's UI layouts (tk2dUILayout, tk2dUILayoutContainer, tk2dUILayoutContainerSizer, tk2dUILayoutItem): keeps the layout items and stacks them along the container's axis.
using System.Collections.Generic;
using UnityEngine;

public class tk2dUILayout : MonoBehaviour
{
	public Vector3 bMin;
	public Vector3 bMax;

	/// <summary>
	/// Only shifts the stored bounds here; 2D Toolkit's Reshape also moves and resizes the layout's
	/// items to fit.
	/// </summary>
	public void Reshape(Vector3 dMin, Vector3 dMax)
	{
		bMin += dMin;
		bMax += dMax;
	}
}

public class tk2dUILayoutContainer : tk2dUILayout
{
	public bool horizontal;
	public Vector2 margin;
	public float spacing;
	public List<tk2dUILayoutItem> layoutItems = new List<tk2dUILayoutItem>();

	public int ItemCount { get { return layoutItems.Count; } }

	public void AddLayout(tk2dUILayout layout, tk2dUILayoutItem item) { AddLayoutAtIndex(layout, item, layoutItems.Count); }

	public void AddLayoutAtIndex(tk2dUILayout layout, tk2dUILayoutItem item, int index)
	{
		item.layout = layout;
		item.gameObj = layout.gameObject;
		layout.transform.SetParent(transform, false);
		layoutItems.Insert(index, item);
		Refresh();
	}

	public void RemoveLayout(tk2dUILayout layout)
	{
		layoutItems.RemoveAll(item => item.layout == layout);
		Refresh();
	}

	public void Clear()
	{
		foreach (tk2dUILayoutItem item in layoutItems)
			if (item.gameObj != null) Destroy(item.gameObj);
		layoutItems.Clear();
	}

	public void Refresh()
	{
		float along = horizontal ? margin.x : margin.y;
		foreach (tk2dUILayoutItem item in layoutItems)
		{
			if (item.layout == null || !item.gameObj.activeSelf) continue;
			Vector3 size = item.layout.bMax - item.layout.bMin;
			item.layout.transform.localPosition = horizontal
				? new Vector3(along - item.layout.bMin.x, -margin.y - item.layout.bMax.y, 0f)
				: new Vector3(margin.x - item.layout.bMin.x, -along - item.layout.bMax.y, 0f);
			along += (horizontal ? size.x : size.y) + spacing;
		}
	}

	public Vector2 GetInnerSize()
	{
		float along = 0f, across = 0f;
		int count = 0;
		foreach (tk2dUILayoutItem item in layoutItems)
		{
			if (item.layout == null || !item.gameObj.activeSelf) continue;
			Vector3 size = item.layout.bMax - item.layout.bMin;
			along += horizontal ? size.x : size.y;
			across = Mathf.Max(across, horizontal ? size.y : size.x);
			count++;
		}
		along += spacing * Mathf.Max(0, count - 1);
		return horizontal ? new Vector2(along + margin.x * 2, across + margin.y * 2) : new Vector2(across + margin.x * 2, along + margin.y * 2);
	}
}

public class tk2dUILayoutContainerSizer : tk2dUILayoutContainer
{
}

public class tk2dUILayoutItem
{
	public tk2dUILayout layout;
	public GameObject gameObj;

	public static tk2dUILayoutItem FixedSizeLayoutItem() { return new tk2dUILayoutItem(); }
}
