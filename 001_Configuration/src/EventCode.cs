/*
 * Thirty-one event codes whose two-digit suffix matches their implicit value, so EventCode00 is 0
 * and also the default, and EventCode30 is 30.
 */
namespace Configuration;
public enum EventCode
{
    EventCode00,
    EventCode01,
    EventCode02,
    EventCode03,
    EventCode04,
    EventCode05,
    EventCode06,
    EventCode07,
    EventCode08,
    EventCode09,
    EventCode10,
    EventCode11,
    EventCode12,
    EventCode13,
    EventCode14,
    EventCode15,
    EventCode16,
    EventCode17,
    EventCode18,
    EventCode19,
    EventCode20,
    EventCode21,
    EventCode22,
    EventCode23,
    EventCode24,
    EventCode25,
    EventCode26,
    EventCode27,
    EventCode28,
    EventCode29,
    EventCode30
}
