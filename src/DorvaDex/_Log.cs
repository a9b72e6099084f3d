using UnityEngine;

namespace DorvaDex
{
	/// <summary>
	/// Writes a log code of one SLog area with its values, e.g. "Assets.AssetBundleIsNotPresentInDownloadQueue: 7".
	/// </summary>
	public static class _Log<T> where T : struct
	{
		public static void Error(T code, params object[] values)
		{
			Debug.LogError(typeof(T).Name + "." + code + ": " + string.Join(", ", values));
		}
	}
}
