using System.Security.Principal;

namespace Configuration
{
    /// <summary>
    /// OS Helper class
    /// </summary>
    internal static class Privileges
    {
        /// <summary>
        /// Gets if the current user has administrator rights
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is current user administrator; otherwise, <c>false</c>.
        /// </value>
        public static bool IsAdministrator
        {
            get {
                // The identity holds an OS token handle, so it is disposed even if the role check
                // throws.
                var identity = WindowsIdentity.GetCurrent();

                try
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
                finally
                {
                    identity?.Dispose();
                }
            }
        }
    }
}
