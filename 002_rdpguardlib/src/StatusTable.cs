/*
 * Maps status codes 0 through 12 to dotted message identifier strings, exposed as one shared
 * table.
 */
using System;
using System.Collections.Generic;

internal sealed class StatusTable : StrictLookup<int>
{
    /// <summary>
    /// Lazy defers building the table until Instance is first read, and in its default mode only
    /// one thread runs the factory.
    /// </summary>
    private static readonly Lazy<StatusTable> lazyInstance = new Lazy<StatusTable>(() => new StatusTable());

    public static StatusTable Instance => lazyInstance.Value;

    /// <summary>
    /// The constructor is private, so Instance is the only way to get the table; the -1 and null
    /// arguments are interpreted by StrictLookup.
    /// </summary>
    private StatusTable()
        : base(new Dictionary<int, string>
        {
            { 0, "SolidCP.ProtectionServices.ProcessXmlMessageConsumerInvalidMessageBody" },
            { 1, "SolidCP.ProtectionServices.ProcessXmlMessageConsumerInvalidMessageSequenceNumber" },
            { 2, "SolidCP.ProtectionServices.ProcessXmlMessageConsumerInvalidMessageSource" },
            { 3, "SolidCP.ProtectionServices.ProcessXmlMessageConsumerInvalidMessageTarget" },
            { 4, "SolidCP.ProtectionServices.ProcessXmlMessageConsumerInvalidUuidsInMessageIdentifier" },
            { 5, "SolidCP.ServiceDeliveryService.MessageCannotBeDelivered" },
            { 6, "SolidCP.ServiceDeliveryService.MessageCannotBeDeliveredCausedByDeliveryCanceled" },
            { 7, "SolidCP.ServiceDeliveryService.MessageCannotBeDeliveredCausedByPolicyViolated" },
            { 8, "SolidCP.ServiceDeliveryService.MessageCannotBeDeliveredCausedByServiceError" },
            { 9, "SolidCP.ServiceDeliveryService.MessageCannotBeDeliveredCausedBySystemError" },
            { 10, "SolidCP.ServiceDeliveryService.MessageCannotBeDeliveredCausedByMessageExpired" },
            { 11, "SolidCP.ServiceDeliveryService.MessageCannotBeDeliveredCausedByHighloadExceeding" },
            { 12, "SolidCP.ServiceDeliveryService.MessageCannotBeDeliveredCausedByCurrentlyUnavailable" }
        }, -1, null)
    {
    }
}
