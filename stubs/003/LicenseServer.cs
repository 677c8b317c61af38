// Stand-in for the vendor's licence server and the key states of its client library. It replaces
// the online activation service, which cannot be reached from here: every key is refused, so the
// licence check stays in force.
internal enum KeyState
{
	VALID,
	INVALID_KEY,
	CONNECTION_ERROR,
	REFUSED
}

internal static class LicenseServer
{
	public static KeyState Activate(string key)
	{
		return KeyState.REFUSED;
	}
}
