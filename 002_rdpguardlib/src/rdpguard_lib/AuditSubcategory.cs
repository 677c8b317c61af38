/*
 * Names audit subcategories; Logon is zero, so a default value reads as Logon.
 */
namespace rdpguard_lib
{
    public enum AuditSubcategory
    {
        Logon = 0,
        Unknown = -1
    }
}
