namespace Configuration
{
    /// <summary>
    /// Fixed values of the command line: the relaunch arguments are
    /// "&lt;ParentProcessPIDKey&gt; &lt;parent pid&gt; &lt;mode 0..9&gt; &lt;count&gt;".
    /// </summary>
    internal static class GlobalConstants
    {
        internal static class LaunchParameters
        {
            public const string ParentProcessPIDKey = "-relaunch";

            /// <summary>
            /// Separates the values that follow the key.
            /// </summary>
            public const string RestartStrategyKey = " ";
        }

        internal static class Verbs
        {
            /// <summary>
            /// The shell verb that starts a program with administrator rights.
            /// </summary>
            public const string RunAsAdmin = "runas";
        }
    }
}
