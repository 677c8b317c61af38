/*
 * Names MySQL log sources; General is implicitly zero and the default, while Unknown is -1.
 */
namespace rdpguard_lib
{
    public enum MySqlLogSource
    {
        General,
        Application,
        Unknown = -1
    }
}
