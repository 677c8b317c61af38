using System;
using System.Linq;
using System.Text;

internal sealed partial class ConfigSource
{
	public static byte[] ToBytes(CacheEntry[] entries)
	{
		return Encoding.UTF8.GetBytes(new ItemsEventArgs(entries).a());
	}

	public void FromBytes(byte[] data)
	{
		// Null or empty input yields an empty array, never null.
		this.Items = EnumerableExtensions.IsNullOrEmpty(data) ? new CacheEntry[0] : ItemsEventArgs.b(Encoding.UTF8.GetString(data)).arf;
	}

	public override bool Equals(object other)
	{
		if (other == null)
		{
			return false;
		}
		if (ReferenceEquals(this, other))
		{
			return true;
		}
		if (other.GetType() != GetType())
		{
			return false;
		}
		return this.FieldsEqual((ConfigSource)other);
	}

	public bool EqualsSet(ConfigSource other)
	{
		if ((object)other == null)
		{
			return false;
		}
		if (ReferenceEquals(this, other))
		{
			return true;
		}
		return this.FieldsEqual(other);
	}

	/// <summary>
	/// Only Key, Label and Items take part in equality and hashing. Kind, ShortCode, Detail, Owner
	/// and Tags are ignored.
	/// </summary>
	private bool FieldsEqual(ConfigSource other)
	{
		if (Key == other.Key && Label == other.Label)
		{
			bool? sameItems;
			if (this.Items == null)
			{
				sameItems = null;
			}
			else
			{
				CacheEntry[] otherItems = other.Items;
				if (otherItems == null)
				{
					otherItems = new CacheEntry[0];
				}
				sameItems = this.Items.SequenceEqual(otherItems);
			}
			// A null other.Items counts as empty when this.Items is set. A null this.Items matches
			// only a null other.Items.
			return sameItems.GetValueOrDefault(this.Items == other.Items);
		}
		return false;
	}

	public override int GetHashCode()
	{
		unchecked
		{
			// Item hashes are summed, with unchecked wraparound. Equal ordered sequences therefore
			// always hash alike.
			int hash = ((-2128831035 * 16777619) ^ Key.GetHashCode()) * 16777619;
			hash = (hash ^ (Label == null ? 0 : Label.GetHashCode())) * 16777619;
			int itemsHash = this.Items != null ? this.Items.Select(item => item.GetHashCode()).Sum() : 0;
			return hash ^ itemsHash;
		}
	}

	public static bool operator ==(ConfigSource _set1, ConfigSource _set2)
	{
		// A null left operand is equal only to null.
		if ((object)_set1 != null)
		{
			return _set1.EqualsSet(_set2);
		}
		return (object)_set2 == null;
	}

	public static bool operator !=(ConfigSource _set1, ConfigSource _set2)
	{
		return !(_set1 == _set2);
	}

	public ulong Key;

	public string Label;

	public KeyKind? Kind;

	public ushort? ShortCode;

	public Placement? Detail;

	public CacheEntry[] Items = new CacheEntry[0];

	public Category Owner;

	public IpAddressRange[] Tags = new IpAddressRange[0];
}
