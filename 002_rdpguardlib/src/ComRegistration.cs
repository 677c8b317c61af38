/*
 * Plain data record pairing a Guid, two strings and a flag, which starts true, with an array of
 * InterfaceRegistration entries.
 */
using System;

internal sealed class ComRegistration
{
    public Guid Clsid;
    public bool IsVisible = true;
    public string ProgId;
    public string Description;
    public InterfaceRegistration[] Interfaces;
}
