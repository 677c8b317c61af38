using System;

namespace Configuration
{
    /// <summary>
    /// Release block of a manifest: product, version, revisions, date, edition and platform.
    /// </summary>
    public sealed class ReleaseInfo
    {
        public string ApiMarker;

        public string SubMarker;

        public string ProductName;

        public string CurrentVersion;

        public string[] CurrentRevision = Array.Empty<string>();

        public long CurrentDate;

        public string EditionId = string.Empty;

        public DateTime EditionRevision;

        public bool Is64Bit;
    }
}
