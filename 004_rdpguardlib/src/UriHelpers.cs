using System;

/// <summary>
/// Helpers for short identifiers and uri schemes
/// </summary>
public class UriHelpers
{
    /// <summary>
    /// Short identifier class
    /// </summary>
    public static class ShortIds
    {
        /// <summary>
        /// Creates an 8 character random string
        /// </summary>
        public static string CreateShortId()
        {
            // Eight hex characters of a new GUID; collisions are possible across many ids.
            return Guid.NewGuid().ToString().Substring(0, 8);
        }
    }

    /// <summary>
    /// Uri scheme class
    /// </summary>
    public static class UriSchemes
    {
        /// <summary>
        /// HTTP: protocol identifier
        /// </summary>
        public const string HttpPrefix = "http://";

        /// <summary>
        /// HTTPS: protocol identifier
        /// </summary>
        public const string HttpsPrefix = "https://";

        /// <summary>
        /// S3: protocol identifier
        /// </summary>
        public const string S3Prefix = "s3://";

        /// <summary>
        /// S3B: protocol identifier
        /// </summary>
        public const string S3BucketPrefix = "s3b://";

        /// <summary>
        /// Determines if a path is an http url
        /// </summary>
        public static bool IsHttpUrl(string _value0)
        {
            // StartsWith uses the current culture and is case sensitive; a null argument throws.
            return _value0.StartsWith(ResourceStringTable.GetString(26013)) || _value0.StartsWith(ResourceStringTable.GetString(25989));
        }

        /// <summary>
        /// Cleans a provided path, removing protocol identifiers
        /// </summary>
        /// <param name="_value0">Path to clean</param>
        /// <returns>Cleaned path</returns>
        public static string StripScheme(string _value0)
        {
            // Null and empty are returned unchanged.
            if (string.IsNullOrEmpty(_value0))
            {
                return _value0;
            }
            // Prefixes are tested in order and only the first match is removed, so a value keeps
            // any further scheme text.
            if (_value0.StartsWith(ResourceStringTable.GetString(25998)))
            {
                return _value0.Substring(ResourceStringTable.GetString(25998).Length);
            }
            if (_value0.StartsWith(ResourceStringTable.GetString(25974)))
            {
                return _value0.Substring(ResourceStringTable.GetString(25974).Length);
            }
            if (_value0.StartsWith(ResourceStringTable.GetString(25983)))
            {
                return _value0.Substring(ResourceStringTable.GetString(25983).Length);
            }
            if (_value0.StartsWith(ResourceStringTable.GetString(25957)))
            {
                return _value0.Substring(ResourceStringTable.GetString(25957).Length);
            }
            return _value0;
        }

        /// <summary>
        /// Replaces the leading scheme identifier of a path with the normalized one
        /// </summary>
        /// <param name="_value">The path to update</param>
        /// <returns>An updated path with the normalized scheme identifier</returns>
        public static string NormalizeS3Scheme(string _value)
        {
            if (!_value.StartsWith(ResourceStringTable.GetString(25964)))
            {
                return _value;
            }
            // Replace changes every occurrence of the prefix, not only the leading one.
            return _value.Replace(ResourceStringTable.GetString(25964), ResourceStringTable.GetString(25940));
        }
    }
}
