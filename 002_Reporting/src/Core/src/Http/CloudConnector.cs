using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Lanvevo.AntiMalware.Core.Settings;
using Lanvevo.AntiMalware.Shared.Logging;

namespace Lanvevo.AntiMalware.Core.Http
{
    /// <summary>
    /// Talks to the cloud through the system's proxy. When the proxy asks for authentication,
    /// OnProxyAuthenticationRequired is asked, and on true the request goes again with the
    /// credentials of AppSettings.Proxy.
    /// </summary>
    public class CloudConnector : IDisposable
    {
        public Func<bool> OnProxyAuthenticationRequired;

        public CloudResponseMessage GetData(string url)
        {
            return Send(() => new HttpRequestMessage(HttpMethod.Get, url));
        }

        /// <summary>
        /// Downloads the URL, only the bytes from fromRange to toRange when fromRange is given.
        /// </summary>
        public CloudResponseMessage DownloadData(string url, long? fromRange, long? toRange)
        {
            return Send(() =>
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                if (fromRange.HasValue)
                {
                    request.Headers.Range = new RangeHeaderValue(fromRange, toRange);
                }

                return request;
            });
        }

        /// <summary>
        /// Posts a multipart/form-data form: one part a field and one a file.
        /// </summary>
        public CloudResponseMessage PostForm(string url, Dictionary<string, string> fields, Dictionary<string, byte[]> files)
        {
            return Send(() =>
            {
                var form = new MultipartFormDataContent();
                foreach (var field in fields)
                {
                    form.Add(new StringContent(field.Value), field.Key);
                }

                foreach (var file in files)
                {
                    form.Add(new ByteArrayContent(file.Value), file.Key, file.Key);
                }

                return new HttpRequestMessage(HttpMethod.Post, url) { Content = form };
            });
        }

        private CloudResponseMessage Send(Func<HttpRequestMessage> createRequest)
        {
            var response = Send(createRequest(), null);
            if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired && OnProxyAuthenticationRequired != null && OnProxyAuthenticationRequired())
            {
                Logger.Info("Sending again with the proxy credentials.");
                response = Send(createRequest(), new NetworkCredential(AppSettings.Proxy.UserName, AppSettings.Proxy.Password));
            }

            return response;
        }

        private static CloudResponseMessage Send(HttpRequestMessage request, ICredentials proxyCredentials)
        {
            var handler = new HttpClientHandler { UseProxy = true, DefaultProxyCredentials = proxyCredentials };
            using (var client = new HttpClient(handler))
            using (request)
            {
                try
                {
                    using (var response = client.SendAsync(request).Result)
                    {
                        return new CloudResponseMessage { StatusCode = response.StatusCode, RawResponse = response.Content.ReadAsByteArrayAsync().Result };
                    }
                }
                catch (Exception ex)
                {
                    return new CloudResponseMessage { StatusCode = 0, Error = ex };
                }
            }
        }

        /// <summary>
        /// Nothing to release: each request has a client of its own.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
