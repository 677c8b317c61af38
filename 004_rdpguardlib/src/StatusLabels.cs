/*
 * Lazily created shared instance that turns a bool into one of two resource strings and checks
 * text for an exact match against a third.
 */
using System;

public class StatusLabels {
    /// <summary>
    /// Lazy&lt;T&gt; built with only a factory runs it once even under concurrent first access.
    /// </summary>
    public static StatusLabels Instance {
        get {
            return lazyInstance.Value;
        }
    }
    public string GetLabel(bool value) {
        if ((!value ? 0 : 1) == 0) {
            return ResourceStringTable.GetString(25918);
        }
        return ResourceStringTable.GetString(25889);
    }
    public bool Matches(string text) {
        return ResourceStringTable.GetString(25893) == text;
    }
    public string this[bool _b] {
        get {
            return this.GetLabel(_b);
        }
    }
    /// <summary>
    /// The string indexer returns a bool, unlike the bool indexer, which returns a label.
    /// </summary>
    public bool this[string _s] {
        get {
            return this.Matches(_s);
        }
    }
    private static readonly Lazy<StatusLabels> lazyInstance = new Lazy<StatusLabels>(() => new StatusLabels());
}
