/*
 * Holds a reply's status, raw body and its UTF-8 text, or the error when none came.
 */
using System;
using System.Net;
using System.Text;

namespace Lanvevo.AntiMalware.Core.Http
{
    public class CloudResponseMessage
    {
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// The 2xx range is inclusive: 204 is true, 300 false, and an unset StatusCode (0) false.
        /// </summary>
        public bool IsSuccessStatusCode => (int)StatusCode >= 200 && (int)StatusCode <= 299;

        public byte[] RawResponse { get; set; } = new byte[0];

        public string StringResponseAsUTF8 => Encoding.UTF8.GetString(RawResponse);

        /// <summary>
        /// The exception when no answer came.
        /// </summary>
        public Exception Error { get; set; }
    }
}
