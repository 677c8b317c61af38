using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// Reads and enforces one audit subcategory, identified by SubcategoryGuid. JSON form is
/// {"&lt;name&gt;": [success, failure]}.
/// </summary>
[JsonConverter(typeof(AuditPolicy.AuditPolicyConverter))]
internal sealed partial class AuditPolicy
{
#if !HOST_STANDINS
	[DllImport("advapi32.dll", EntryPoint = "AuditQuerySystemPolicy", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.U1)]
	private static extern bool QuerySystemPolicy(ref Guid guid, uint PolicyCount, out IntPtr pAuditPolicy);

	[DllImport("advapi32.dll", EntryPoint = "AuditSetSystemPolicy", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.U1)]
	private static extern bool SetSystemPolicy(IntPtr pAuditPolicy, uint PolicyCount);

	[DllImport("advapi32.dll", EntryPoint = "AuditFree")]
	private static extern void FreeBuffer(IntPtr pBuffer);
#endif

	/// <summary>
	/// Throws Win32Exception if the native query fails.
	/// </summary>
	public static AuditPolicy Query()
	{
		da.a();
		Guid subcategory = SubcategoryGuid;
		IntPtr buffer;
		// A count of 1 asks for a single policy structure.
		if (!QuerySystemPolicy(ref subcategory, 1u, out buffer))
		{
			throw new Win32Exception(Marshal.GetLastWin32Error());
		}
		try
		{
			return FromBuffer(buffer);
		}
		finally
		{
			// The native buffer is released with AuditFree even when FromBuffer throws.
			FreeBuffer(buffer);
		}
	}

	private static AuditPolicy FromBuffer(IntPtr p)
	{
		if (p == IntPtr.Zero)
		{
			throw new InvalidDataException(StringTable.bj(29312));
		}
		PolicyBuffer info = Marshal.PtrToStructure<PolicyBuffer>(p);
		// Rejects a buffer that describes a different subcategory from the one requested.
		if (info.CategoryId != SubcategoryGuid)
		{
			throw new InvalidDataException(StringTable.bj(29428));
		}
		// Bit 1 is success auditing and bit 2 is failure auditing.
		return new AuditPolicy
		{
			SuccessAuditing = (info.Flags & 1u) != 0u,
			FailureAuditing = (info.Flags & 2u) != 0u
		};
	}

	/// <summary>
	/// Never throws: failures while setting or verifying are logged.
	/// </summary>
	public static void Enforce()
	{
		try
		{
			da.a();
			using (dc marshaller = new dc())
			{
				PolicyBuffer policy = default(PolicyBuffer);
				policy.CategoryId = SubcategoryGuid;
				// 3 sets both bits, enabling success and failure auditing together.
				policy.Flags = 3u;
				if (!SetSystemPolicy(marshaller.b<PolicyBuffer>(policy), 1u))
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
			}
		}
		catch (Exception ex)
		{
			LogFailure(StringTable.bj(31710), ex);
			// Verification is skipped when the set call itself failed.
			return;
		}
		try
		{
			// Reads the policy back, because a successful set does not prove both flags stuck. A
			// mismatch is only logged.
			AuditPolicy current = Query();
			if (!current.SuccessAuditing || !current.FailureAuditing)
			{
				Logger.j(StringTable.bj(30753) + string.Format(StringTable.bj(30794), current.SuccessAuditing, current.FailureAuditing));
				return;
			}
			Logger.i(StringTable.bj(30828));
		}
		catch (Exception ex)
		{
			LogFailure(StringTable.bj(30895), ex);
		}
	}

	private static void LogFailure(string message, Exception error)
	{
		Win32Exception win32Error = error as Win32Exception;
		// The native error code is added only for Win32Exception. Other errors get an empty code.
		string code = win32Error != null ? string.Format(StringTable.bj(31002), win32Error.NativeErrorCode) : string.Empty;
		Logger.j(string.Format(StringTable.bj(31014), message, code, Environment.NewLine, error));
	}

	public bool SuccessAuditing;

	public bool FailureAuditing;

	private static readonly Guid SubcategoryGuid = StandInGuid.From(StringTable.bj(31060));

	private class AuditPolicyConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return typeof(AuditPolicy).IsAssignableFrom(objectType);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			AuditPolicy policy = (AuditPolicy)value;
			writer.WriteStartObject();
			writer.WritePropertyName(StringTable.bj(29352));
			// Order matters: ReadJson takes index 0 as success and index 1 as failure.
			serializer.Serialize(writer, new bool[] { policy.SuccessAuditing, policy.FailureAuditing });
			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Takes the first property whatever its name. Its value must be an array of at least
			// two booleans.
			JToken flags = JObject.Load(reader).Properties().First<JProperty>().Value;
			return new AuditPolicy
			{
				SuccessAuditing = (bool)flags[0],
				FailureAuditing = (bool)flags[1]
			};
		}
	}

	public struct PolicyBuffer
	{
		public Guid CategoryId;

		public uint Flags;

		public Guid SubcategoryId;
	}
}
