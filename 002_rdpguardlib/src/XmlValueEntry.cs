/*
 * Pairs a registry value kind with the value it holds.
 */
using Microsoft.Win32;

internal sealed class XmlValueEntry {
	public RegistryValueKind ValueKind;

	public object Value;
}
