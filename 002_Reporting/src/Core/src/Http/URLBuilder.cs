using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Lanvevo.AntiMalware.Core.Utils;

namespace Lanvevo.AntiMalware.Core.Http
{
    public static class URLBuilder
    {
        /// <summary>
        /// The base URL as it is without parts; with parts, "md5" in the query carries the MD5 of
        /// their bytes in order, so the cloud can check what it received.
        /// </summary>
        public static string BuildCloudURL(string baseURL, Dictionary<string, byte[]> parts)
        {
            if (parts == null)
            {
                return baseURL;
            }

            var md5 = MD5Utils.ComputeMD5(parts.Values.SelectMany(part => part).ToArray());
            return BuildQueryString(baseURL, new NameValueCollection { { "md5", md5 } });
        }

        public static string BuildQueryString(string baseURL, NameValueCollection queryString)
        {
            var query = string.Join("&", queryString.AllKeys.Select(key => Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(queryString[key])));
            return baseURL + (baseURL.Contains("?") ? "&" : "?") + query;
        }
    }
}
