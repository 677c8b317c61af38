/*
 * Reads a web response body as JSON and takes one field from the first element of an array
 * property, returning null when either is absent and a formatted error text when parsing or lookup
 * throws.
 */
using System;
using System.Net;
using System.Security;

using Newtonsoft.Json.Linq;

internal sealed class ApiResponseReader {
    public static string ExtractFirstValue(WebResponse a) {
        string result;
        using (var at = a.GetResponseStream()) {
            using (var sr = new System.IO.StreamReader(at)) {
                var json = sr.ReadToEnd();
                try {
                    var array = JObject.Parse(json);
                    // The HasValues check keeps an empty array from reaching the [0] index below.
                    if (array[StringTable.Get(31083)] != null && array[StringTable.Get(31083)].HasValues) {
                        var jtoken = array[StringTable.Get(31083)][0];
                        if(jtoken[StringTable.Get(25872)] != null) {
                            return jtoken[StringTable.Get(25872)].ToString();
                        }
                    }
                } catch (Exception ex) {
                    return string.Format(StringTable.Get(25887), ex);
                }
                result = null;
            }
        }
        return result;
    }
}
