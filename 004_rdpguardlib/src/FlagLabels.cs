/// <summary>
/// Maps a bool to one of two resource strings and tests whether text equals a third resource
/// string; the bool and string indexers just forward to these two methods.
/// </summary>
public class FlagLabels {
    public string GetLabel(bool value) {
        if ((!value ? 0 : 1) == 0) {
            return ResourceStringTable.GetString(25925);
        }
        return ResourceStringTable.GetString(25934);
    }
    public bool Matches(string text) {
        return ResourceStringTable.GetString(25910) == text;
    }
    public string this[bool _b] {
        get {
            return this.GetLabel(_b);
        }
    }
    public bool this[string _s] {
        get {
            return this.Matches(_s);
        }
    }
}
