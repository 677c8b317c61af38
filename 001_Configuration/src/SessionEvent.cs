/*
 * None is 0 and the default, Login 1, Logout 2, Unknown -1.
 */
namespace Configuration;
public enum SessionEvent
{
    None,
    Login,
    Logout,
    Unknown = -1
}
