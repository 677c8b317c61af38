/*
 * Turns comma-separated text into an array of include and exclude entries, passing each part
 * through the resolver first. Any UseMax entry is removed from the items and stored as Revision,
 * and ToString writes the list back in that form.
 */
using System.Threading;
using System.Linq;

internal sealed class EntryList2
{
    public delegate string StringResolver(string text);
    static int instanceCount;

    private int InstanceId {set; get;}

    public int Revision { get; private set; }
    public Entry[] Items { get; private set; }
    
    public static EntryList2 Parse(string text, StringResolver resolver)
    {
        // The query is lazy, so both the FirstOrDefault scan and the array build enumerate it, and
        // the resolver runs again for parts already seen.
        var entries = from part in StringExtensions.SplitOnComma(text)
                      select Entry.Create(resolver(part));

        var useMax = entries.FirstOrDefault(entry => "UseMax" == entry.Key);

        return new EntryList2
        {
            Items = (from entry in entries
                     where "UseMax" != entry.Key
                     select entry).ToArray(),
            Revision = useMax == null ? 0 : int.Parse(useMax.Value)
        };
    }

    private EntryList2() => InstanceId = Interlocked.Increment(ref instanceCount);

    public override string ToString() => string.Join(",",
        from entry in Items
        select entry.ToString()) + (Revision > 0 ? $",UseMax={Revision}" : null);
}
