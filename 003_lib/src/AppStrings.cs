/// <summary>
/// Exposes one resource-table string, fetched anew from ResourceStrings on every read.
/// </summary>
internal static class AppStrings
{
	public static string Text
	{
		get
		{
			return ResourceStrings.Lookup(61108);
		}
	}
}
