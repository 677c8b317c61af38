/*
 * Turns three kinds of stored settings into SettingBinding objects. Each binding pairs a key, the
 * current argument and the current rule with a callback that writes a new value and rule back into
 * its source. Names of fields and elements are checked before any binding is built. ApplyAll
 * pushes a fresh State 0 rule into every binding and clears its value. MergeBindings later
 * resolves each rule against an earlier binding set matched by key, then writes the results back
 * through the same callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
internal static class BindingBuilder
{
    /// <summary>
    /// Builds one binding over settings.Reference. The callback goes through TargetContext, so an
    /// assignment also stores the updated target back into settings.Reference.
    /// </summary>
    public static SettingBinding[] BuildFromConfig(ServiceSettings2 settings)
    {
        TargetContext context = new TargetContext();
        context.Source = settings;
        context.Target = context.Source.Reference;
        return new SettingBinding[]
        {
            new SettingBinding(StringTable.bj(54372), context.Target.f, context.Target.g, new System.Action<string, ValueRule>(context.Assign))
        }
        ;
    }

    /// <summary>
    /// Every field's h is validated as a name first, so a bad or duplicate name throws before any
    /// binding exists. Then ToBinding builds one binding per field, in input order.
    /// </summary>
    public static SettingBinding[] BuildFromFields(CacheEntry3[] fields)
    {
        if (BindingSelectors.NameSelector == null)
        {
            // The selector delegates are created on first use and kept in static fields for later
            // calls.
            BindingSelectors.NameSelector = new System.Func<CacheEntry3, string>(BindingSelectors.Instance.NameOf);
        }

        ValidateNames(System.Linq.Enumerable.Select(fields, BindingSelectors.NameSelector));
        if (BindingSelectors.BindingSelector == null)
        {
            BindingSelectors.BindingSelector = new System.Func<CacheEntry3, SettingBinding>(BindingSelectors.Instance.ToBinding);
        }

        return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(fields, BindingSelectors.BindingSelector));
    }

    /// <summary>
    /// Elements are named by Description. An element whose Target matches none of the types
    /// BuildElement tests yields null, and PresentFilter drops it, so the result can be shorter
    /// than the input.
    /// </summary>
    public static SettingBinding[] BuildFromElements(SettingsEntry[] elements)
    {
        if (BindingSelectors.ElementNameSelector == null)
        {
            BindingSelectors.ElementNameSelector = new System.Func<SettingsEntry, string>(BindingSelectors.Instance.ElementNameOf);
        }

        ValidateNames(System.Linq.Enumerable.Select(elements, BindingSelectors.ElementNameSelector));
        System.Func<SettingsEntry, SettingBinding> selector;
        if ((selector = BindingCache.Converter) == null)
        {
            selector = (BindingCache.Converter = new System.Func<SettingsEntry, SettingBinding>(BuildElement));
        }

        if (BindingSelectors.PresentFilter == null)
        {
            BindingSelectors.PresentFilter = new System.Func<SettingBinding, bool>(BindingSelectors.Instance.IsPresent);
        }

        return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(System.Linq.Enumerable.Select(elements, selector), BindingSelectors.PresentFilter));
    }

    /// <summary>
    /// Picks the binding by the runtime type of element.Target, testing bu, then bs, then br; the
    /// first match wins. The key is Description wrapped in fixed text plus a per-type suffix.
    /// Returns null when no type matches.
    /// </summary>
    public static SettingBinding BuildElement(SettingsEntry element)
    {
        RefBinder binder = new RefBinder();
        string prefix = StringTable.bj(54421) + element.Description + StringTable.bj(54431);
        BackgroundTask target = element.Target;
        binder.BuTarget = target as bu;
        if (binder.BuTarget != null)
        {
            return new SettingBinding(prefix + StringTable.bj(54425), binder.BuTarget.l, binder.BuTarget.alq, new System.Action<string, ValueRule>(binder.AssignBu));
        }

        target = element.Target;
        binder.BsTarget = target as bs;
        if (binder.BsTarget != null)
        {
            return new SettingBinding(prefix + StringTable.bj(54415), binder.BsTarget.h, binder.BsTarget.alq, new System.Action<string, ValueRule>(binder.AssignBs));
        }

        target = element.Target;
        binder.BrTarget = target as br;
        if (binder.BrTarget != null)
        {
            return new SettingBinding(prefix + StringTable.bj(54449), binder.BrTarget.e, binder.BrTarget.alq, new System.Action<string, ValueRule>(binder.AssignBr));
        }

        return null;
    }

    /// <summary>
    /// Throws ErrorCode.c on the first name that is null or empty, longer than 128 characters, or
    /// holds a character other than a letter, digit, '-' or '_'. It also throws on a name that
    /// repeats an earlier one. Comparison is ordinal, so "Web" and "web" both pass, while "web 1"
    /// fails on the space.
    /// </summary>
    private static void ValidateNames(System.Collections.Generic.IEnumerable<string> names)
    {
        System.Collections.Generic.HashSet<string> seen = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);
        foreach (string name in names)
        {
            if (!string.IsNullOrEmpty(name) && name.Length <= 128)
            {
                System.Func<char, bool> charFilter = BindingSelectors.NameCharFilter;
                if (charFilter == null)
                {
                    charFilter = new System.Func<char, bool>(BindingSelectors.Instance.IsNameChar);
                    BindingSelectors.NameCharFilter = charFilter;
                }

                // IsNameChar returns true for a disallowed character, so Any flags an invalid
                // name. Add returns false on a duplicate. Either case skips the continue and
                // reaches the throw.
                if (!System.Linq.Enumerable.Any(name, charFilter) && seen.Add(name))
                {
                    continue;
                }
            }

            throw new StoreException(ErrorCode.c, System.Array.Empty<string>());
        }
    }

    /// <summary>
    /// Each callback gets a null value and a new rule with State 0 and the given name. HasValue is
    /// set when the binding had a non-empty argument. Mode comes from modeSelector, or is 0 when
    /// none is passed.
    /// </summary>
    public static void ApplyAll(SettingBinding[] bindings, string name, System.Func<SettingBinding, int> modeSelector = null)
    {
        for (int i = 0; i < bindings.Length; i++)
        {
            SettingBinding binding = bindings[i];
            binding.Apply.Invoke(null, new ValueRule
            {
                State = 0,
                HasValue = !string.IsNullOrEmpty(binding.Argument),
                Name = name,
                Mode = modeSelector != null ? modeSelector(binding) : 0
            }
            );
        }
    }

    /// <summary>
    /// All checks and resolutions run in the first loop, before anything is written, so a throw
    /// leaves every binding unchanged. Keys in previous must be unique, because ToDictionary throws
    /// on a duplicate.
    /// </summary>
    public static void MergeBindings(SettingBinding[] bindings, SettingBinding[] previous, string name)
    {
        if (BindingSelectors.KeySelector == null)
        {
            BindingSelectors.KeySelector = new System.Func<SettingBinding, string>(BindingSelectors.Instance.KeyOf);
        }

        System.Collections.Generic.Dictionary<string, SettingBinding> previousByKey = System.Linq.Enumerable.ToDictionary(previous, BindingSelectors.KeySelector);
        System.Collections.Generic.List<string> values = new System.Collections.Generic.List<string>();
        for (int i = 0; i < bindings.Length; i++)
        {
            SettingBinding binding = bindings[i];
            if (binding.Rule == null)
            {
                throw new StoreException(ErrorCode.d, System.Array.Empty<string>());
            }

            SettingBinding old;
            bool hasPrevious = previousByKey.TryGetValue(binding.Key, out old);
            // A State 0 rule must carry the same name passed here, as ApplyAll sets it; otherwise
            // ErrorCode.e is thrown.
            if (binding.Rule.State == 0)
            {
                if (binding.Rule.Name != name)
                {
                    throw new StoreException(ErrorCode.e, System.Array.Empty<string>());
                }
            }

            values.Add(binding.Rule.Resolve(binding.Argument, old != null ? old.Argument : null, hasPrevious));
        }

        for (int i = 0; i < bindings.Length; i++)
        {
            // The rule is passed as null, so each target ends up holding the resolved value and no
            // rule.
            bindings[i].Apply.Invoke(values[i], null);
        }
    }

    /// <summary>
    /// Instance methods used as LINQ delegates, plus static fields that cache those delegates after
    /// first use.
    /// </summary>
    [System.Serializable]
    private sealed class BindingSelectors
    {
        public static readonly BindingSelectors Instance = new BindingSelectors();
        public static System.Func<CacheEntry3, string> NameSelector;
        public static System.Func<CacheEntry3, SettingBinding> BindingSelector;
        public static System.Func<SettingsEntry, string> ElementNameSelector;
        public static System.Func<SettingBinding, bool> PresentFilter;
        public static System.Func<char, bool> NameCharFilter;
        public static System.Func<SettingBinding, string> KeySelector;

        internal string NameOf(CacheEntry3 field)
        {
            return field.h;
        }

        internal SettingBinding ToBinding(CacheEntry3 field)
        {
            BindingBuilder.ItemBinder binder = new BindingBuilder.ItemBinder();
            binder.Item = field;
            return new SettingBinding(StringTable.bj(54444) + binder.Item.h + StringTable.bj(54524), binder.Item.f, binder.Item.g, new System.Action<string, ValueRule>(binder.Assign));
        }

        internal string ElementNameOf(SettingsEntry element)
        {
            return element.Description;
        }

        internal bool IsPresent(SettingBinding binding)
        {
            return binding != null;
        }

        internal bool IsNameChar(char c)
        {
            return !char.IsLetterOrDigit(c) && c != '-' && !(c == '_');
        }

        internal string KeyOf(SettingBinding binding)
        {
            return binding.Key;
        }
    }

    /// <summary>
    /// Captures the settings object and its Reference, so the callback can update the target and
    /// then store it back.
    /// </summary>
    private sealed class TargetContext
    {
        public ProfileInfo Target;
        public ServiceSettings2 Source;
        internal void Assign(string value, ValueRule rule)
        {
            Target.f = value;
            Target.g = rule;
            this.Source.Reference = Target;
        }
    }

    private sealed class ItemBinder
    {
        public CacheEntry3 Item;
        internal void Assign(string value, ValueRule rule)
        {
            Item.f = value;
            Item.g = rule;
        }
    }

    /// <summary>
    /// Only the field for the matched target type is set. Each Assign method writes the value and
    /// rule into its own target.
    /// </summary>
    private sealed class RefBinder
    {
        public bu BuTarget;
        public bs BsTarget;
        public br BrTarget;
        internal void AssignBu(string value, ValueRule rule)
        {
            BuTarget.l = value;
            BuTarget.alq = rule;
        }

        internal void AssignBs(string value, ValueRule rule)
        {
            BsTarget.h = value;
            BsTarget.alq = rule;
        }

        internal void AssignBr(string value, ValueRule rule)
        {
            BrTarget.e = value;
            BrTarget.alq = rule;
        }
    }

    private static class BindingCache
    {
        public static System.Func<SettingsEntry, SettingBinding> Converter;
    }
}
