using System;
using System.Linq;

/// <summary>
/// Setting whose text form is the list of rule codes held in settings.Rules, one code per rule.
/// </summary>
internal sealed class ItemListOption : GuardSettingBase
{
	public override string Name
	{
		get => ResourceStrings.Lookup(18564);
	}
	protected override string Description
	{
		get
		{
			return ResourceStrings.Lookup(18639);
		}
	}
	protected override HelpOption[] Options
	{
		get
		{
			return new HelpOption[]{new HelpOption(this.Name, ResourceStrings.Lookup(18738))};
		}
	}
	protected override string GetValue(GuardSettings settings)
	{
		string separator = ResourceStrings.Lookup(18777);
		AccessRule[] rules = settings.Rules;
		Func<AccessRule, string> selector;
		// The delegate is built once and kept in a static field, so later calls reuse the same
		// instance.
		if ((selector = ItemListOption.ItemListCache.itemNameSelector) == null)
		{
			selector = new Func<AccessRule, string>(ItemListOption.ItemListCache.Instance.SelectItemName);
			ItemListOption.ItemListCache.itemNameSelector = selector;
		}
		return string.Join(separator, rules.Select(selector).ToArray<string>());
	}
	protected override void SetValue(GuardSettings settings, string value)
	{
		Func<string, AccessRule> factory;
		if ((factory = ItemListOption.ItemListCache.itemFromText) == null)
		{
			factory = new Func<string, AccessRule>(ItemListOption.ItemListCache.Instance.CreateItem);
			ItemListOption.ItemListCache.itemFromText = factory;
		}
		// Each comma-separated piece becomes a new rule; the whole list replaces settings.Rules
		// rather than adding to it.
		settings.Rules = StringExtensions.SplitOnComma(value).Select(factory).ToArray<AccessRule>();
	}
	[Serializable]
	private sealed class ItemListCache
	{
		public static readonly ItemListOption.ItemListCache Instance = new ItemListOption.ItemListCache();
		public ItemListCache()
		{
		}
		internal string SelectItemName(AccessRule rule)
		{
			return rule.Code;
		}
		internal AccessRule CreateItem(string code)
		{
			// Only the code comes from the input; the display name is looked up from it, so the
			// text form keeps no display names.
			return new AccessRule
			{
				Code = code,
				DisplayName = RegionNameLookup.GetEnglishRegionName(code)
			};
		}
		public static Func<AccessRule, string> itemNameSelector;
		public static Func<string, AccessRule> itemFromText;
	}
}
