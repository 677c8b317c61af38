/*
 * Sets one query parameter on a URL, but only when the value is not blank, the URL is absolute
 * http or https, the host matches a fixed name regardless of case, and the path passes one of four
 * prefix, exact or suffix tests. In every other case the URL is returned unchanged.
 */
using System;
using System.Collections.Specialized;
using System.Web;

namespace Configuration
{
    internal static class UrlQueryBuilder
    {
        public static string AppendQueryParameter(string url, string value)
        {
            Uri uri;

            if (string.IsNullOrWhiteSpace(value) || (Uri.TryCreate(url, UriKind.Absolute, out uri) == false))
            {
                return url;
            }

            if (((uri.Scheme != Uri.UriSchemeHttp) && (uri.Scheme != Uri.UriSchemeHttps))
                || (string.Equals(uri.Host, StringDecoder.Decode(32348), StringComparison.OrdinalIgnoreCase) == false))
            {
                return url;
            }

            string path = uri.AbsolutePath;

            if ((path.StartsWith(StringDecoder.Decode(32361), StringComparison.OrdinalIgnoreCase) == false)
                && (path.StartsWith(StringDecoder.Decode(32359), StringComparison.OrdinalIgnoreCase) == false)
                && (path != StringDecoder.Decode(32370))
                && (path.EndsWith(StringDecoder.Decode(32368), StringComparison.OrdinalIgnoreCase) == false))
            {
                return url;
            }

            // ParseQueryString decodes the existing parameters. Assigning the key replaces any
            // earlier value, and ToString re-encodes the query. UriBuilder keeps the scheme, host,
            // port and path.
            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);

            query[StringDecoder.Decode(32266)] = value;

            return new UriBuilder(uri) { Query = query.ToString() }.Uri.AbsoluteUri;
        }
    }
}
