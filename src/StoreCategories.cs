/// <summary>
/// Shop tabs, as PopupManager.Shop takes them.
/// </summary>
public static class StoreCategories
{
	public const int HARDCURRENCY = 2;
}
