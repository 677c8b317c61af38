/*
 * Holds a command group that exposes six format providers, together with static helpers that check
 * text input. Lookup and FindNode match user-supplied text without regard to case and throw
 * ArgumentException when nothing matches. ThrowIfFailed turns a non-null error code from a
 * Document into a FormatException, and DescribeError maps that code to message text. The static
 * constructor builds the two StringValueMap fields once, and every caller shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class ConfigCatalog : CommandGroup2 {
    public static readonly StringValueMap<int> CodeNames;

    public static readonly StringValueMap<int> ShortCodeNames;

    /// <summary>
    /// Runs once, before any static member is first read, so both maps are filled by then;
    /// CodeNames lists its int keys in the order 0, 1, 3, 2.
    /// </summary>
    static ConfigCatalog() {
        CodeNames = new StringValueMap<int>(new Dictionary<int, string> {
            [0] = ResourceStrings.Lookup(5391),
            [1] = ResourceStrings.Lookup(59630),
            [3] = ResourceStrings.Lookup(59617),
            [2] = ResourceStrings.Lookup(60152)
        }, 0, null);
        ShortCodeNames = new StringValueMap<int>(new Dictionary<int, string> {
            [0] = ResourceStrings.Lookup(60151),
            [1] = ResourceStrings.Lookup(63436)
        }, 0, null);
    }

    public override string Name {
        get {
            return ResourceStrings.Lookup(8347);
        }
    }

    /// <summary>
    /// Each read builds new provider instances, so two reads never share command objects.
    /// </summary>
    public override Command[] Commands {
        get {
            return new Command[] { new JsonProvider(), new XmlProvider(), new CsvProvider(), new YamlProvider(), new IniProvider(), new EnvProvider() };
        }
    }

    /// <summary>
    /// Checks the key against the map's Values with OrdinalIgnoreCase, and only a matching key
    /// reaches the indexer; on a miss, the exception text lists every accepted value, joined by a
    /// separator.
    /// </summary>
    public static T Lookup<T>(StringValueMap<T> pw, string key) {
        if (!pw.Values.Contains(key, StringComparer.OrdinalIgnoreCase)) {
            throw new ArgumentException(ResourceStrings.Lookup(8421) + string.Join(ResourceStrings.Lookup(8398), pw.Values));
        }
        return pw[key];
    }

    /// <summary>
    /// When allowEmpty is true, the one resource string compared here skips the length check; any
    /// other value must pass ShortIds.IsWithinLength, or an ArgumentException is thrown.
    /// </summary>
    public static void ValidateName(string s, bool allowEmpty) {
        if (!(allowEmpty && s == ResourceStrings.Lookup(8393)) && !Utilities.ShortIds.IsWithinLength(s)) {
            throw new ArgumentException(ResourceStrings.Lookup(8495));
        }
    }

    public static Node FindNode(Document o, string n) {
        // Matching ignores case; no match yields null and the ArgumentException below, while two
        // or more matches make SingleOrDefault throw InvalidOperationException instead.
        Node node = o.auc.SingleOrDefault(a => a.c.Equals(n, StringComparison.OrdinalIgnoreCase));
        if (node == null) {
            throw new ArgumentException(ResourceStrings.Lookup(8556));
        }
        return node;
    }

    public static void ThrowIfFailed(Document oRuleSet) {
        // A null result means there is no error, and the method returns quietly; any other string
        // is rewritten by DescribeError into the FormatException message.
        string errors = oRuleSet.a();
        if (errors == null) {
            return;
        }
        throw new FormatException(DescribeError(errors));
    }

    /// <summary>
    /// Compares the code against each known code by ordinal equality, in order, and the first match
    /// wins; some messages embed a number, so for example prefix + 100 + suffix yields the prefix,
    /// then the digits "100", then the suffix.
    /// </summary>
    public static string DescribeError(string s) {
        if (s != null) {
            if (s == ResourceStrings.Lookup(8590)) {
                return ResourceStrings.Lookup(9826);
            }
            if (s == ResourceStrings.Lookup(8794)) {
                return ResourceStrings.Lookup(9909) + 100 + ResourceStrings.Lookup(9864);
            }
            if (s == ResourceStrings.Lookup(8770)) {
                return ResourceStrings.Lookup(15105);
            }
            if (s == ResourceStrings.Lookup(8874)) {
                return ResourceStrings.Lookup(304);
            }
            if (s == ResourceStrings.Lookup(9398)) {
                return ResourceStrings.Lookup(361) + 8760 + ResourceStrings.Lookup(330);
            }
            if (s == ResourceStrings.Lookup(8837)) {
                return ResourceStrings.Lookup(325) + 100 + ResourceStrings.Lookup(414);
            }
            if (s == ResourceStrings.Lookup(9468)) {
                return ResourceStrings.Lookup(408) + 999 + ResourceStrings.Lookup(330);
            }
            if (s == ResourceStrings.Lookup(9422)) {
                return ResourceStrings.Lookup(498) + 1000 + ResourceStrings.Lookup(473);
            }
            if (s == ResourceStrings.Lookup(9298)) {
                return ResourceStrings.Lookup(548);
            }
            if (s == ResourceStrings.Lookup(9523)) {
                // This message includes every entry of Node.b, joined by a separator.
                return ResourceStrings.Lookup(632) + string.Join(ResourceStrings.Lookup(610), Node.b) + ResourceStrings.Lookup(414);
            }
            if (s == ResourceStrings.Lookup(9493)) {
                return ResourceStrings.Lookup(605);
            }
            if (s == ResourceStrings.Lookup(9584)) {
                return ResourceStrings.Lookup(665) + 1000 + ResourceStrings.Lookup(414);
            }
            if (s == ResourceStrings.Lookup(9544)) {
                return ResourceStrings.Lookup(753) + 999 + ResourceStrings.Lookup(330);
            }
            if (s == ResourceStrings.Lookup(9445)) {
                return ResourceStrings.Lookup(708) + 100 + ResourceStrings.Lookup(800);
            }
            if (s == ResourceStrings.Lookup(9369)) {
                return ResourceStrings.Lookup(774);
            }
            if (s == ResourceStrings.Lookup(9600)) {
                return ResourceStrings.Lookup(858);
            }
            if (s == ResourceStrings.Lookup(9703)) {
                return ResourceStrings.Lookup(943);
            }
            if (s == ResourceStrings.Lookup(9791)) {
                return ResourceStrings.Lookup(1453);
            }
        }
        // An unknown code falls through to a generic prefix followed by the code itself; a null
        // code skips every comparison and yields the prefix alone, because concatenating null adds
        // nothing.
        return ResourceStrings.Lookup(5070) + s;
    }
}
