/*
 * Plain data record holding two Guids and a default flag, kept in the Interfaces array of
 * ComRegistration.
 */
using System;

internal sealed class InterfaceRegistration
{
    public bool IsDefault;
    public Guid Iid;
    public Guid TypeLibId;
}
