/*
 * Turns source items and user profiles into CommandEntry objects. Each entry carries a name, two
 * current values and a setter closure that writes changes back to the originating object. Names
 * are validated as a group before any entry is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class CommandFactory
{
    static public CommandEntry[] BuildFromItems(SourceItem[] _vals)
    {
        CheckUniqueNames(_vals.Select(_v => _v.h));
        // Entry names take the form item[name]. The lambda captures _v, so the setter updates the
        // original item's f and g.
        return _vals.Select(_v => new CommandEntry("item[" + _v.h + "]", _v.f, _v.g, (_value, _set) => { _v.f = _value; _v.g = _set; })).ToArray();
    }

    static public CommandEntry[] BuildFromEntries(UserProfile[] _vals)
    {
        CheckUniqueNames(_vals.Select(_v => _v.DisplayName));
        // Profiles whose Content matches none of the three known types produce null and are
        // dropped, so the result can be shorter than the input.
        return _vals.Select(_v => CreateCommand(_v)).Where(_c => _c != null).ToArray();
    }

    static public CommandEntry CreateCommand(UserProfile _profile)
    {
        string _name = "profile[" + _profile.DisplayName + "]";

        // The types are tried in a fixed order, and the first match wins. For example, a profile
        // named abc holding a SecondaryRecord yields profile[abc].record.
        SecondaryRecord _record = _profile.Content as SecondaryRecord;
        if (_record != null)
            return new CommandEntry(_name + ".record", _record.g, _record.auy, (_value, _set) => { _record.g = _value; _record.auy = _set; });

        ItemTarget _target = _profile.Content as ItemTarget;
        if (_target != null)
            return new CommandEntry(_name + ".target", _target.c, _target.auy, (_value, _set) => { _target.c = _value; _target.auy = _set; });

        EntryTarget _entry = _profile.Content as EntryTarget;
        if (_entry != null)
            return new CommandEntry(_name + ".entry", _entry.q, _entry.auy, (_value, _set) => { _entry.q = _value; _entry.auy = _set; });

        return null;
    }

    static private void CheckUniqueNames(IEnumerable<string> _names)
    {
        HashSet<string> _seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (string _name in _names)
        {
            // A valid name is non-empty, at most 128 characters long, and made only of letters,
            // digits, '-' or '_'. It must also differ, ordinally, from every earlier name.
            if (!string.IsNullOrEmpty(_name) && _name.Length <= 128
                && !_name.Any(_c => !char.IsLetterOrDigit(_c) && _c != '-' && _c != '_')
                && _seen.Add(_name))
                continue;
            // The first invalid or repeated name aborts the whole batch, so no commands are
            // returned for any input.
            throw new ErrorException(OrdinalSlot.Slot2);
        }
    }
}
