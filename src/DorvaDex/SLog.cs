namespace DorvaDex
{
	/// <summary>
	/// Log codes, one enum per area, written through _Log.
	/// </summary>
	public static class SLog
	{
		public enum Assets
		{
			AssetBundleIsNotPresentInDownloadQueue,
		}
	}
}
