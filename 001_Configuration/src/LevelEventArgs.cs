using System;
using System.Globalization;

namespace Configuration
{
    /// <summary>
    /// Body of the "clear a category" request (pipe 70): the category number.
    /// </summary>
    internal sealed class LevelEventArgs : EventArgs
    {
        public LevelEventArgs(ServiceStatus level)
        {
            Level = level;
        }

        public ServiceStatus Level { get; }

        public string ToText() => ((int)Level).ToString(CultureInfo.InvariantCulture);
    }
}
