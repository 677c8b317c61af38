/*
 * The Default member is 0, so default(UpdateMode) equals Default; Unknown is -1.
 */
namespace Configuration;
public enum UpdateMode
{
    Default,
    Auto,
    Manual,
    Unknown = -1
}
