/*
 * Holds an ordered list of BlockRule entries and converts it to and from a versioned JSON
 * document. CheckEntries returns the first problem it finds as a message, or null when there is
 * none. ThrowIfInvalid turns that message into a FormatException. ToJson calls it before writing
 * and FromJson calls it before returning, so neither accepts a list that fails the check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    internal sealed class ProxyList
    {
        public BlockRule[] Entries = Array.Empty<BlockRule>();

        public string CheckEntries()
        {
            // A null array or one with more than 100 entries fails at once; an empty array passes,
            // because the loop body never runs.
            if (this.Entries is null || this.Entries.Length > 100)
                return StringDecoder.dna(7562);
            // Names and trimmed labels must be unique ignoring case, so "Rule1" and "rule1"
            // collide; protocols are tracked separately.
            var ids_c = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var names_c = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var protos_c = new HashSet<Protocol>();
            var rules_c = this.Entries;
            int n_c = 0;
            while (n_c < rules_c.Length)
            {
                var rule = rules_c[n_c];
                if (rule is null)
                    return StringDecoder.dna(7392);
                // Each rule's own Validate runs before the duplicate checks, so its message takes
                // precedence for that rule.
                string e_c = rule.Validate();
                if (e_c is not null)
                    return e_c;
                if (!ids_c.Add(rule.Name))
                    return StringDecoder.dna(7320);
                if (!names_c.Add(rule.Label.Trim()))
                    return StringDecoder.dna(7355);
                // Because && short-circuits, only rules whose Type is the SearchField default
                // enter the protocol set: two such rules with the same Protocol fail, but a
                // default-type rule and another rule may share one.
                if (rule.Type == default(SearchField) && !protos_c.Add(rule.Protocol))
                    return StringDecoder.dna(7256);
                n_c = n_c + 1;
            }
            return null;
        }

        public void ThrowIfInvalid()
        {
            string e_c = this.CheckEntries();
            if (e_c is not null)
                throw new FormatException(e_c);
        }

        public string ToJson()
        {
            this.ThrowIfInvalid();
            // The version is written as 1, the only value FromJson accepts; enums are written as
            // integers, and a null Usernames becomes an empty array.
            var json_c = new JObject { [StringDecoder.dna(7084)] = 1, [StringDecoder.dna(7090)] = new JArray(this.Entries.Select(rule => new JObject {
                    [StringDecoder.dna(7614)] = rule.Name,
                    [StringDecoder.dna(7600)] = rule.Label,
                    [StringDecoder.dna(7490)] = rule.Enabled,
                    [StringDecoder.dna(7514)] = (int)rule.Type,
                    [StringDecoder.dna(7519)] = (int)rule.Protocol,
                    [StringDecoder.dna(7508)] = rule.MaxConnections,
                    [StringDecoder.dna(7533)] = rule.WindowMinutes,
                    [StringDecoder.dna(7551)] = rule.DurationHours,
                    [StringDecoder.dna(7433)] = new JArray(rule.Usernames ?? Array.Empty<string>()),
                    [StringDecoder.dna(7446)] = rule.Notify,
                    [StringDecoder.dna(15730)] = rule.SubnetMode,
                    [StringDecoder.dna(15627)] = rule.Threshold,
                    [StringDecoder.dna(15646)] = rule.BlockMinutes,
                    [StringDecoder.dna(15648)] = rule.PrefixLength,
                }).ToArray()) };
            return json_c.ToString(Formatting.None);
        }

        public static ProxyList FromJson(string a)
        {
            if (string.IsNullOrEmpty(a))
                return new ProxyList();
            // JObject.Parse throws on malformed text and on JSON whose top level is not an object.
            var json_c = JObject.Parse(a);
            var rules_c = json_c[StringDecoder.dna(7021)] as JArray;
            var version_c = (int?)json_c[StringDecoder.dna(7026)];
            // A missing version key casts to null, so a missing version, any version other than 1,
            // or a rules value that is missing or not an array all throw FormatException.
            if (rules_c is null || version_c is not 1)
                throw new FormatException(StringDecoder.dna(7031));
            // Name and Label become null when their keys are absent, but Enabled, Type and
            // Protocol use non-nullable casts and throw; any integer is cast into the enums
            // unchecked, and optional fields fall back to Notify true, SubnetMode 0, Threshold 10,
            // BlockMinutes 10 and PrefixLength 24.
            var result_c = new ProxyList {
                Entries = rules_c.Select(token => new BlockRule {
                    Name = (string)token[StringDecoder.dna(15543)],
                    Label = (string)token[StringDecoder.dna(15470)],
                    Enabled = (bool)token[StringDecoder.dna(15459)],
                    Type = (SearchField)(int)token[StringDecoder.dna(15483)],
                    Protocol = (Protocol)(int)token[StringDecoder.dna(15396)],
                    MaxConnections = ((int?)token[StringDecoder.dna(15421)]).GetValueOrDefault(),
                    WindowMinutes = ((int?)token[StringDecoder.dna(15306)]).GetValueOrDefault(),
                    DurationHours = ((int?)token[StringDecoder.dna(15300)]).GetValueOrDefault(),
                    Usernames = token[StringDecoder.dna(15318)]?.ToObject<string[]>() ?? Array.Empty<string>(),
                    Notify = ((bool?)token[StringDecoder.dna(15330)]).GetValueOrDefault(true),
                    SubnetMode = ((int?)token[StringDecoder.dna(15356)]).GetValueOrDefault(0),
                    Threshold = ((int?)token[StringDecoder.dna(15349)]).GetValueOrDefault(10),
                    BlockMinutes = ((int?)token[StringDecoder.dna(15258)]).GetValueOrDefault(10),
                    PrefixLength = ((int?)token[StringDecoder.dna(15266)]).GetValueOrDefault(24),
                }).ToArray(),
            };
            // Duplicates and lists of more than 100 rules found in the document surface here as
            // FormatException.
            result_c.ThrowIfInvalid();
            return result_c;
        }
    }
}
