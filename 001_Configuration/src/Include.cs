/*
 * Describes which ports a setting covers and turns that description into concrete port ranges.
 * PortFilter pairs a PortsMode with a port list. It compares filters by mode plus the list taken
 * as an unordered sequence, and reads and writes itself as a two-key JSON object through its
 * nested converter. PortRange.FromFilter connects the two types: SelectedOnly yields one
 * single-port range per distinct non-zero port, AllExceptSelected yields the gaps between the
 * excluded ports, and AllPorts yields null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using rdpguard.lib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Configuration
{
    [JsonConverter(typeof(PortFilterConverter))]
    public class PortFilter
    {
        public PortsMode Mode;

        /// <summary>
        /// Starts empty; PortsEqual and GetHashCode still treat a null list the same as an empty
        /// one.
        /// </summary>
        public ushort[] Ports = new ushort[0];

        /// <summary>
        /// True when every port is covered or the list has at least one entry, so an empty list
        /// under any other mode counts as inactive.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return (Mode == PortsMode.AllPorts)
                    || !Enumerables.IsNullOrEmpty(Ports);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // An exact type match is required here, unlike SameAs and the == operator, which
            // accept any PortFilter.
            if (obj.GetType() != GetType())
                return false;
            return PortsEqual(((PortFilter)obj));
        }

        /// <summary>
        /// Ignores port order but not repetition: [80, 443] equals [443, 80], while [80, 80]
        /// differs from [80].
        /// </summary>
        private bool PortsEqual(PortFilter _set)
        {
            return (Mode == _set.Mode)
                && ((Ports ?? new ushort[0]).OrderBy(p => p).SequenceEqual((_set.Ports ?? new ushort[0]).OrderBy(p => p)));
        }

        public bool SameAs(PortFilter _set)
        {
            if (_set is null)
                return false;
            if (ReferenceEquals(this, _set))
                return true;

            return PortsEqual(_set);
        }

        /// <summary>
        /// Summing the port hashes makes the result independent of order, which keeps it consistent
        /// with PortsEqual. The unchecked block lets the constant cast and the multiplications
        /// wrap.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = (int)2166136261;
                hash = (hash * 16777619) ^ Mode.GetHashCode();
                hash = (hash * 16777619) ^ (Ports == null ? 0 : Ports.Sum(x => x.GetHashCode()));
                return hash;
            }
        }

        /// <summary>
        /// A null left side equals only a null right side; otherwise SameAs decides, and it returns
        /// false for a null right side.
        /// </summary>
        public static bool operator ==(PortFilter _set1, PortFilter _set2)
        {
            if (_set1 is null)
                return _set2 is null;
            return _set1.SameAs(_set2);
        }

        public static bool operator !=(PortFilter _set1, PortFilter _set2)
        {
            return !(_set1 == _set2);
        }

        private class PortFilterConverter : JsonConverter
        {
            /// <summary>
            /// Produces {"PortsMode": &lt;mode as integer&gt;, "Ports": [...]}; these keys must
            /// match the ones ReadJson looks up.
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                PortFilter filter = (PortFilter)value;
                writer.WriteStartObject();

                writer.WritePropertyName("PortsMode");
                serializer.Serialize(writer, (int)filter.Mode);

                writer.WritePropertyName("Ports");
                serializer.Serialize(writer, filter.Ports);

                writer.WriteEndObject();
            }

            /// <summary>
            /// Missing keys leave the defaults of a new PortFilter: mode value 0 and an empty port
            /// list. The mode integer is cast without checking that it names a defined PortsMode.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var json_obj = JObject.Load(reader);

                PortFilter filter = new PortFilter();

                if (json_obj.TryGetValue("PortsMode", out var mode))
                    filter.Mode = (PortsMode)(int)mode;

                if (json_obj.TryGetValue("Ports", out var ports))
                    filter.Ports = ports.ToObject<ushort[]>();

                return filter;
            }

            public override bool CanConvert(Type objectType)
            {
                return typeof(PortFilter).IsAssignableFrom(objectType);
            }
        }
    }


    public struct PortRange : IEquatable<PortRange>
    {
        public ushort Start, End;

        public bool IsSingle { get { return Start == End; } }


        /// <summary>
        /// Performs no checks, so port 0 is accepted here; FromPorts removes zeros before calling
        /// it.
        /// </summary>
        public PortRange(ushort _port)
        {
            Start = End = _port;
        }

        /// <summary>
        /// Rejects port 0 at either end and reversed bounds: (10, 5) throws, while (5, 5) is a
        /// valid single port.
        /// </summary>
        public PortRange(ushort _min, ushort _max)
        {
            if ((_min == 0) || (_max == 0) || (_min > _max))
                throw new ArgumentOutOfRangeException();

            Start = _min;
            End = _max;
        }

        /// <summary>
        /// Example: [443, 0, 80, 443] gives [80-80, 443-443]. Null or empty input gives an empty
        /// array, not null.
        /// </summary>
        public static PortRange[] FromPorts(ushort[] _ports)
        {
            if (Enumerables.IsNullOrEmpty(_ports)) return (new PortRange[] { });

            return _ports.Where(p => (p != 0)).Distinct().OrderBy(p => p)
                .Select(p => new PortRange(p)).ToArray();
        }

        /// <summary>
        /// A null filter is replaced by a new one with mode value 0. Returns null for AllPorts, for
        /// any mode not handled below, and, through ExceptFrom, when AllExceptSelected lists no
        /// non-zero port.
        /// </summary>
        public static PortRange[] FromFilter(PortFilter _ports)
        {
            if (_ports == null)
                _ports = new PortFilter();
            if (_ports.Mode == PortsMode.AllPorts)
                return null;

            if (PortsMode.SelectedOnly == _ports.Mode)
            {
                return FromPorts(_ports.Ports);
            }
            else if (PortsMode.AllExceptSelected == _ports.Mode)
            {
                // kinda transform it to actual one range by using explicit ports exclusion
                return ExceptFrom(_ports.Ports);
            }

            return null;
        }


        /// <summary>
        /// Builds the complement of the excluded ports within 1..65535. Example: [443, 80] sorts to
        /// [80, 443] and gives 1-79, 81-442 and 444-65535. Adjacent exclusions such as 80 and 81
        /// add no empty range, because s is not below the second one.
        /// </summary>
        private static PortRange[] ExceptFrom(ushort[] _ports)
        {
            var nonZeroSorted = (_ports ?? new ushort[0]).Where(p => p != 0).Distinct().OrderBy(p => p).ToArray();
            if (!nonZeroSorted.Any())
                return null;

            var rg_list = new List<PortRange>();

            // s is an int so that it can hold 65536 when 65535 is excluded; that value then skips
            // the final range.
            int s = 1;

            for (int i = 0; i < nonZeroSorted.Length; i++)
            {
                ushort excluded = nonZeroSorted[i];
                if (s < excluded)
                    rg_list.Add(new PortRange((ushort)s, (ushort)(excluded - 1)));

                s = excluded + 1;
            }

            // the last one could be added separately
            if (s <= 65535)
                rg_list.Add(new PortRange((ushort)s, (ushort)65535));

            return rg_list.ToArray();
        }

        public bool Equals(PortRange range)
        {
            return (this.Start == range.Start) && (this.End == range.End);
        }

        public override bool Equals(object obj)
        {
            if (obj is PortRange)
            {
                var range = (PortRange)obj;
                return Equals(range);
            }
            return false;
        }

        /// <summary>
        /// Packs Start into the high 16 bits and End into the low 16, so distinct ranges get
        /// distinct hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)((Start << 16) ^ End);
        }

        public static bool operator ==(PortRange _v1, PortRange _v2)
        {
            return _v1.Equals(_v2);
        }

        public static bool operator !=(PortRange _v1, PortRange _v2)
        {
            return !_v1.Equals(_v2);
        }

    }
}
