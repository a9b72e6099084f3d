/*
 * Multiplies local scales component-wise up the parent chain, e.g. (2,1,1) under (3,3,3) gives
 * (6,3,3); rotation is ignored.
 */
using UnityEngine;

public class TransformUtils
{
	/// <summary>
	/// モデルの大きさを親の大きさから計算したワールド基準scaleで返す
	/// </summary>
	public static Vector3 GetWorldScale (Transform transform) {
		var lossyScale = transform.localScale;
		for (var parent = transform.parent; parent != null; parent = parent.parent) {
			lossyScale = Vector3.Scale (lossyScale, parent.localScale);
		}
		return lossyScale;
	}
}
