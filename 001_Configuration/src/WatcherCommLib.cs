namespace Configuration
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// A single blocked entry.
	/// </summary>
	[JsonConverter(typeof(BlockEntry.BlockEntryConverter))]
	internal sealed class BlockEntry
	{
		/// <summary>
		/// The default block duration in hours.
		/// </summary>
		public static int DefaultHours = 24;


		/// <summary>
		/// The blocked source: its address range, protocol and user name.
		/// </summary>
		public SessionProfile Target;
		/// <summary>
		/// The date when the entry was blocked.
		/// </summary>
		public DateTime BlockDate = DateTime.Now;
		/// <summary>
		/// The blocked ranges, each with its own unblock date.
		/// </summary>
		public BlockRange[] Ranges = Array.Empty<BlockRange>();
		/// <summary>
		/// A note attached to this entry.
		/// </summary>
		public string Note = String.Empty;


		/// <summary>
		/// Gets the latest unblock date of the ranges, or the block date plus the default hours when there are no ranges.
		/// </summary>
		public DateTime UnblockDate
		{
			get
			{
				// Entries without ranges fall back to the default duration; with ranges, the entry
				// stays blocked until its last range expires.
				if (Ranges.Length > 0)
				{
					return Ranges.Max(r => r.UnblockDate);
				}

				// DefaultHours is a mutable static, so changing it shifts the unblock date of
				// every range-less entry at once, including already stored ones.
				return BlockDate.AddHours(DefaultHours);
			}
		}

		/// <summary>
		/// Gets whether the mode of the blocked source is not one of the default ones.
		/// </summary>
		public bool IsAllowed
		{
			get
			{
				return !ProtocolNames2.Defaults.Contains(Target.Mode);
			}
		}


		public BlockEntry()
		{
		}

		/// <summary>
		/// Picks the correct deserializer for the given text.
		/// </summary>
		/// <param name="readableText">JSON or XML serialized text.</param>
		public static BlockEntry Parse(string readableText)
		{
			// An empty string is rejected here because the next check reads the first character.
			if (String.IsNullOrEmpty(readableText)) throw new ArgumentNullException(nameof(readableText));

			// Only the first character picks the format, so leading whitespace before the brace or
			// angle bracket makes the text unsupported.
			if ('{' == readableText[0]) return JsonConvert.DeserializeObject<BlockEntry>(readableText);
			if ('<' == readableText[0]) return ParseXml(readableText);
			throw new NotSupportedException("No deserializer found for serialized Block: " + readableText);
		}

		/// <summary>
		/// Reads an instance from an XML string serialization.
		/// </summary>
		public static BlockEntry ParseXml(string xmlText)
		{
			var rootElement = SafeXmlDocument.FromXml(xmlText).RootElement;

			// A missing Version element is read as version 1; any other number than 1 or 2 throws
			// below.
			ushort outputVersion = 1;                                                     // The original output had no Version element; treat it as version 1.
			if (null != rootElement["Version"]) outputVersion = ushort.Parse(rootElement["Version"]!.InnerText);

			if (1 == outputVersion) return FromXmlV1(xmlText);
			if (2 == outputVersion) return FromXmlV2(xmlText);

			throw new Exception(String.Format("Unexpected serialized Block version.  Found: '{0}'.  Expected: '1' or '2'.", outputVersion));
		}

		/// <summary>
		/// Reads an instance from a Version 2 XML string serialization.
		/// </summary>
		private static BlockEntry FromXmlV2(string xmlText)
		{
			BlockEntry block;

			// The text is parsed again here and once more inside SessionProfile.Parse, which reads
			// the target from the same whole document.
			var rootElement = SafeXmlDocument.FromXml(xmlText).RootElement;
			block = new BlockEntry
			{
				Target = SessionProfile.Parse(xmlText),
				BlockDate = DateTime.FromBinary(long.Parse(rootElement["BlockDate"]!.InnerText)),
			};
			// The RuleName element is optional; when absent the note keeps its empty default.
			var ruleNameElement = rootElement["RuleName"];
			if (null != ruleNameElement)
			{
				block.Note = ruleNameElement.InnerText;
			}

			return block;
		}

		/// <summary>
		/// Reads an instance from a Version 1 XML string serialization.
		/// </summary>
		private static BlockEntry FromXmlV1(string xmlText)
		{
			// Version 1 stores a single address, so the host becomes a one-address range.
			var rootElement = SafeXmlDocument.FromXml(xmlText).RootElement;
			var block = new BlockEntry
			{
				Target = new SessionProfile
				{
					Host = new IpRange(IPAddress.Parse(rootElement["Address"]!.InnerText)),
				},
				BlockDate = DateTime.FromBinary(long.Parse(rootElement["BlockDate"]!.InnerText)),
			};
			// Protocol and Username are optional here and keep the SessionProfile defaults when
			// absent.
			if (rootElement["Protocol"] != null)
			{
				block.Target.Protocol = rootElement["Protocol"]!.InnerText;
			}
			if (rootElement["Username"] != null)
			{
				block.Target.UserName = rootElement["Username"]!.InnerText;
			}

			return block;
		}


		public override bool Equals(object? obj)
		{
			if (null == obj) return false;
			if (Object.ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != this.GetType()) return false;

			return HasSameValues((BlockEntry)obj);
		}

		/// <summary>
		/// Determines whether two instances have equal values.
		/// </summary>
		public bool IsEqualTo(BlockEntry? obj)
		{
			if (null == obj) return false;
			if (Object.ReferenceEquals(this, obj)) return true;

			return HasSameValues(obj);
		}

		private bool HasSameValues(BlockEntry obj)
		{
			// Note is not compared, so entries differing only in their note are equal.
			return Target == obj.Target
				&& DateTime.Equals(BlockDate, obj.BlockDate)
				&& Ranges.SequenceEqual(obj.Ranges);
		}

		public override int GetHashCode()
		{
			// Overflow is expected in the multiplications, so unchecked keeps the hash from
			// throwing in a checked build.
			unchecked               // Allow overflow in the hashing calculation.
			{
				const int PrimeNumberA = 16777619;
				// The hash uses only Target and BlockDate, a subset of the fields that equality
				// compares, so equal entries still hash alike.
				const int PrimeNumberB = unchecked((int)2166136261);

				int hash = PrimeNumberB;

				// Suitable nullity checks are needed because of the initial seed introduced above.
				hash *= PrimeNumberA;
				// A null Target leaves the hash unchanged at this step instead of throwing.
				if (null != Target) hash ^= Target.GetHashCode();

				hash *= PrimeNumberA;
				hash ^= BlockDate.GetHashCode();

				return hash;
			}
		}

		/// <summary>
		/// A null left side is equal only to another null; a non-null left side delegates to
		/// IsEqualTo, which handles a null right side.
		/// </summary>
		public static bool operator ==(BlockEntry? _set1, BlockEntry? _set2)
		{
			if (_set1 is not null)
			{
				return _set1.IsEqualTo(_set2);
			}
			else
			{
				return _set2 is null;
			}
		}

		public static bool operator !=(BlockEntry? _set1, BlockEntry? _set2)
		{
			return !(_set1 == _set2);
		}

		private class BlockEntryConverter : JsonConverter
		{
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				var entry = (BlockEntry)value;

				writer.WriteStartObject();
				writer.WritePropertyName(StringDecoder.dna(7640));
				// Dates are written with ToBinary so that ReadJson can restore them, including
				// their kind, with FromBinary.
				serializer.Serialize(writer, entry.BlockDate.ToBinary());
				writer.WritePropertyName(StringDecoder.dna(7882));
				serializer.Serialize(writer, entry.Note);
				writer.WritePropertyName(StringDecoder.dna(7952));
				serializer.Serialize(writer, entry.Target);
				// The ranges property is written only when there are ranges; ReadJson treats a
				// missing one as empty.
				if (entry.Ranges.Length != 0)
				{
					writer.WritePropertyName(StringDecoder.dna(7653));
					serializer.Serialize(writer, new JArray(entry.Ranges.Select(r => r.ToJObject())));
				}
				writer.WriteEndObject();
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				var json = JObject.Load(reader);
				var entry = new BlockEntry
				{
					BlockDate = DateTime.FromBinary((long)json[StringDecoder.dna(7611)]),
					Note = (string)json[StringDecoder.dna(7605)],
					Target = json[StringDecoder.dna(7496)].ToObject<SessionProfile>(),
				};
				// A missing or non-array ranges value yields an empty array, which keeps Ranges
				// non-null for UnblockDate and equality.
				var ranges = json[StringDecoder.dna(7503)] as JArray;
				entry.Ranges = null == ranges
					? Array.Empty<BlockRange>()
					: ranges.Select(BlockRange.FromJToken).ToArray();
				return entry;
			}

			public override bool CanConvert(Type objectType)
			{
				return typeof(BlockEntry).IsAssignableFrom(objectType);
			}
		}
	}

	/// <summary>
	/// A blocked address range with its own unblock date.
	/// </summary>
	internal sealed class BlockRange : IEquatable<BlockRange>
	{
		public readonly string Address;
		public readonly string Description;
		public readonly DateTime UnblockDate;


		public BlockRange(string address, string description, DateTime unblockDate)
		{
			Address = address;
			Description = description;
			UnblockDate = unblockDate;
		}

		public bool Equals(BlockRange? other)
		{
			return other is not null
				&& Address == other.Address
				&& Description == other.Description
				&& UnblockDate == other.UnblockDate;
		}

		public override bool Equals(object? obj)
		{
			var other = obj as BlockRange;
			return other is not null && Equals(other);
		}

		public override int GetHashCode()
		{
			// XOR of the three hashes gives the same result for any order of equal field hashes;
			// this is acceptable because equality still checks each field.
			return (Address?.GetHashCode() ?? 0) ^ (Description?.GetHashCode() ?? 0) ^ UnblockDate.GetHashCode();
		}

		/// <summary>
		/// Writes this instance to a JSON object.
		/// </summary>
		public JObject ToJObject()
		{
			return new JObject
			{
				[StringDecoder.dna(7930)] = Address,
				[StringDecoder.dna(7753)] = Description,
				[StringDecoder.dna(1361)] = UnblockDate.ToBinary(),
			};
		}

		/// <summary>
		/// Reads an instance from a JSON token.
		/// </summary>
		public static BlockRange FromJToken(JToken token)
		{
			return new BlockRange(
				(string)token[StringDecoder.dna(12440)],
				(string)token[StringDecoder.dna(11662)],
				DateTime.FromBinary((long)token[StringDecoder.dna(11651)]));
		}
	}

	/// <summary>
	/// A list of blocked entries.
	/// </summary>
	[JsonConverter(typeof(BlockEventArgs.BlockEventArgsConverter))]
	internal sealed class BlockEventArgs : EventArgs
	{
		/// <summary>
		/// The blocked entries.
		/// </summary>
		public BlockEntry[] Entries;


		public BlockEventArgs(BlockEntry[] blocks)
		{
			Entries = blocks;
		}

		/// <summary>
		/// Serializes this instance to a JSON string.
		/// </summary>
		public string ToJson()
		{
			return JsonConvert.SerializeObject(this);
		}

		/// <summary>
		/// Picks the correct deserializer for the given text.
		/// </summary>
		/// <param name="readableText">JSON or XML serialized text.</param>
		public static BlockEventArgs Parse(string readableText)
		{
			if (String.IsNullOrEmpty(readableText)) throw new ArgumentNullException(nameof(readableText));

			if ('{' == readableText[0]) return JsonConvert.DeserializeObject<BlockEventArgs>(readableText);
			if ('<' == readableText[0]) return FromXml(readableText);
			throw new NotSupportedException("No deserializer found for serialized BlockList: " + readableText);
		}

		/// <summary>
		/// Reads an instance from an XML string serialization.
		/// </summary>
		private static BlockEventArgs FromXml(string xmlText)
		{
			var result = SafeXmlDocument.FromXml(xmlText);
			// Each root node is parsed on its own through BlockEntry.Parse, so an XML list may mix
			// version 1 and version 2 entries.
			return new BlockEventArgs(result.RootNodes.Select(c => BlockEntry.Parse(c.OuterXml)).ToArray());
		}

		private class BlockEventArgsConverter : JsonConverter
		{
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				var args = (BlockEventArgs)value;

				writer.WriteStartObject();
				writer.WritePropertyName(StringDecoder.dna(7841));
				serializer.Serialize(writer, args.Entries);
				writer.WriteEndObject();
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				// Only the first property of the object is read, whatever its name, so readers
				// depend on the entries being written first.
				return new BlockEventArgs(JObject.Load(reader).Properties().First().Value.ToObject<BlockEntry[]>());
			}

			public override bool CanConvert(Type objectType)
			{
				return typeof(BlockEventArgs).IsAssignableFrom(objectType);
			}
		}
	}

	/// <summary>
	/// Orders blocked entries by the chosen sort order.
	/// </summary>
	internal sealed class BlockEntryComparer : IComparer<BlockEntry>
	{
		private readonly BlockListSortOrder _sortOrder = BlockListSortOrder.Unsorted;

		public BlockEntryComparer(BlockListSortOrder order)
		{
			_sortOrder = order;
		}

		public int Compare(BlockEntry? a, BlockEntry? b)
		{
			// Null entries sort before all non-null entries.
			if (null == a && null == b) return 0;
			if (null == a && null != b) return -1;
			if (null != a && null == b) return 1;

			return CompareByOrder(a!, b!, _sortOrder);
		}

		private static int CompareByOrder(BlockEntry a, BlockEntry b, BlockListSortOrder order)
		{
			switch (order)
			{
				case BlockListSortOrder.IPAscending: return CompareByIP(a, b);
				case BlockListSortOrder.IPDescending: return -1 * CompareByIP(a, b);

				// Unsorted still orders by ascending block date, so an unsorted list has a stable,
				// predictable order.
				case BlockListSortOrder.Unsorted: return CompareByBlockDate(a, b);
				case BlockListSortOrder.BlockDateDescending: return -1 * CompareByBlockDate(a, b);
				case BlockListSortOrder.UnblockDateAscending: return CompareByUnblockDate(a, b);
				case BlockListSortOrder.UnblockDateDescending: return -1 * CompareByUnblockDate(a, b);

				case BlockListSortOrder.ProtocolAscending: return CompareByProtocol(a, b);
				case BlockListSortOrder.ProtocolDescending: return -1 * CompareByProtocol(a, b);

				// Unknown orders treat every pair as equal, leaving the relative order to the sort
				// algorithm.
				default: return 0;
			}
		}

		private static int CompareByIP(BlockEntry a, BlockEntry b)
		{
			// Ranges are ordered by start address, then by end address when starts match.
			int result = a.Target.Host.Start.CompareTo(b.Target.Host.Start);
			if (0 == result) result = a.Target.Host.End.CompareTo(b.Target.Host.End);

			return result;
		}

		private static int CompareByBlockDate(BlockEntry a, BlockEntry b)
		{
			return a.BlockDate.CompareTo(b.BlockDate);
		}

		private static int CompareByUnblockDate(BlockEntry a, BlockEntry b)
		{
			return a.UnblockDate.CompareTo(b.UnblockDate);
		}

		private static int CompareByProtocol(BlockEntry a, BlockEntry b)
		{
			return String.Compare(a.Target.Protocol, b.Target.Protocol);
		}
	}
}
