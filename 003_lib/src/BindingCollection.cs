using System;
using System.Collections.Generic;
using System.Linq;

abstract class BindingCollection<T>
{
    public abstract Binding<T>[] Bindings { get; }

    public string KeyList { get { return string.Join(ResourceStrings.Lookup(13982), Bindings.Select(binding => binding.Key)); } }

    public Binding<T>[] ParseBindings(string text)
    {
        return BindFromDictionary(BindingParser.ParseOptions(text, Bindings.Select(binding => binding.Key)));
    }

    public Binding<T>[] BindFromDictionary(Dictionary<string, string> values)
    {
        var result = new List<Binding<T>>();

        foreach (var pair in values)
        {
            var binding = Bindings.FirstOrDefault(item => item.Key.Equals(pair.Key, StringComparison.OrdinalIgnoreCase));
            if (binding != null)
            {
                binding.Value = pair.Value;
                result.Add(binding);
            }
        }

        return result.ToArray();
    }
}
