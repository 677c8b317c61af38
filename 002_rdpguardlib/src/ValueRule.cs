/*
 * Describes how a setting's value is handled through a State from 0 to 3, a has-value flag, a name
 * and a Mode. Rules round-trip through one XML element via ToXml and FromXml, with State stored by
 * name. Resolve picks the final value from a new value and a previous one. StripTokens removes
 * given tokens from text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml;
internal sealed class ValueRule
{
    /// <summary>
    /// Maps each State to its name in both directions, case-sensitively. An unknown number gives an
    /// empty name and an unknown name gives -1; ToXml and FromXml turn either into ErrorCode.f.
    /// </summary>
    private static readonly StrictLookup<int> StateNames = new StrictLookup<int>(new System.Collections.Generic.Dictionary<int, string>{
    {
        0,
        StringTable.bj(54980)
    },
    {
        1,
        StringTable.bj(54295)
    },
    {
        2,
        StringTable.bj(54349)
    },
    {
        3,
        StringTable.bj(54391)
    }
}, -1, string.Empty)
    {
        IgnoreCase = false
    };

    /// <summary>
    /// Defaults to 2; with an empty value, Resolve returns null for this state.
    /// </summary>
    public int State = 2;
    public bool HasValue;
    public string Name;
    public int Mode;
    /// <summary>
    /// Non-empty text gives State 1 with HasValue set, which Resolve keeps as the new value; null
    /// or empty text gives State 2.
    /// </summary>
    public static ValueRule FromText(string text)
    {
        return new ValueRule
        {
            State = string.IsNullOrEmpty(text) ? 2 : 1,
            HasValue = !string.IsNullOrEmpty(text)
        }
        ;
    }

    /// <summary>
    /// Replaces each non-empty token, and its URI-escaped form, with one fixed string. Longer
    /// tokens go first, so with "abcd" and "ab" the longer token is replaced whole. The escaped
    /// form is tried only for tokens up to 32766 characters. Null text returns null.
    /// </summary>
    public static string StripTokens(string text, params string[] tokens)
    {
        if (text == null)
        {
            return null;
        }

        System.Func<string, bool> nonEmpty = TextPredicates.NonEmptyPredicate;
        if (nonEmpty == null)
        {
            nonEmpty = new System.Func<string, bool>(TextPredicates.Instance.IsNonEmpty);
            TextPredicates.NonEmptyPredicate = nonEmpty;
        }

        System.Collections.Generic.IEnumerable<string> present = System.Linq.Enumerable.Where<string>(tokens, nonEmpty);
        System.Func<string, int> length = TextPredicates.LengthSelector;
        if (length == null)
        {
            length = new System.Func<string, int>(TextPredicates.Instance.LengthOf);
            TextPredicates.LengthSelector = length;
        }

        using (System.Collections.Generic.IEnumerator<string> enumerator = System.Linq.Enumerable.OrderByDescending<string, int>(present, length).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                string token = enumerator.Current;
                if (token.Length <= 32766)
                {
                    text = text.Replace(System.Uri.EscapeDataString(token), StringTable.bj(59793));
                }

                text = text.Replace(token, StringTable.bj(59793));
            }
        }

        return text;
    }

    public string ToXml()
    {
        string stateName = StateNames[State];
        if (string.IsNullOrEmpty(stateName))
        {
            throw new StoreException(ErrorCode.f, System.Array.Empty<string>());
        }

        string modeName;
        // Modes 1 and 2 get a mode attribute. Mode 0 or any other value omits it, which FromXml
        // reads back as 0.
        if (Mode == 2)
        {
            modeName = StringTable.bj(59824);
        }
        else if (Mode == 1)
        {
            modeName = StringTable.bj(59789);
        }
        else
        {
            modeName = null;
        }

        string modeAttribute = modeName == null ? string.Empty : string.Concat(StringTable.bj(59823), modeName, StringTable.bj(59859));
        // Name is escaped with SecurityElement.Escape so XML special characters survive inside the
        // attribute.
        return string.Concat(new string[] { StringTable.bj(59871), stateName, StringTable.bj(59894), HasValue ? StringTable.bj(59883) : StringTable.bj(59885), StringTable.bj(54800), System.Security.SecurityElement.Escape(Name), StringTable.bj(59859), modeAttribute, StringTable.bj(54789) });
    }

    public static ValueRule FromXml(System.Xml.XmlElement element)
    {
        if (element == null)
        {
            return null;
        }

        int state = StateNames[element.GetAttribute(StringTable.bj(54785))];
        if (state == -1)
        {
            throw new StoreException(ErrorCode.f, System.Array.Empty<string>());
        }

        ValueRule rule = new ValueRule();
        rule.State = state;
        // HasValue is true only when the attribute equals one exact string; a missing attribute or
        // other text gives false.
        rule.HasValue = element.GetAttribute(StringTable.bj(54837)) == StringTable.bj(54845);
        rule.Name = element.GetAttribute(StringTable.bj(54868));
        string modeName = element.GetAttribute(StringTable.bj(54819));
        int mode;
        if (modeName == StringTable.bj(54842))
        {
            mode = 1;
        }
        else if (modeName == StringTable.bj(54964))
        {
            mode = 2;
        }
        else
        {
            mode = 0;
        }

        rule.Mode = mode;
        return rule;
    }

    /// <summary>
    /// State 1 with a non-empty value returns that value. Any other state with a non-empty value
    /// throws ErrorCode.g. With an empty value, State 2 returns null, and State 0 returns previous
    /// when a previous binding existed. States 1 and 3, and State 0 without a previous binding,
    /// throw ErrorCode.h. For example, State 0 with previous "a" and hasPrevious true returns "a".
    /// </summary>
    public string Resolve(string value, string previous, bool hasPrevious)
    {
        if (State == 1)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }
        }

        if (!string.IsNullOrEmpty(value))
        {
            throw new StoreException(ErrorCode.g, System.Array.Empty<string>());
        }

        if (State == 2)
        {
            return null;
        }

        if (State == 0 & hasPrevious)
        {
            return previous;
        }

        throw new StoreException(ErrorCode.h, System.Array.Empty<string>());
    }

    [System.Serializable]
    private sealed class TextPredicates
    {
        public static readonly TextPredicates Instance = new TextPredicates();
        public static System.Func<string, bool> NonEmptyPredicate;
        public static System.Func<string, int> LengthSelector;

        internal bool IsNonEmpty(string text)
        {
            return !string.IsNullOrEmpty(text);
        }

        internal int LengthOf(string text)
        {
            return text.Length;
        }
    }
}
