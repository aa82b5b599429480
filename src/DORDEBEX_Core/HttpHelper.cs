using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace DORDEBEX_Core.Helper
{
    public class HttpHelper
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Posts the body with each pair of headers as a request header; returns the reply's text.
        /// </summary>
        public static string Post(string url, string body, string contentType, Dictionary<string, string> headers)
        {
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                request.Content = new StringContent(body, Encoding.UTF8, contentType);
                foreach (KeyValuePair<string, string> header in headers)
                {
                    request.Headers.Add(header.Key, header.Value);
                }
                return Client.Send(request).Content.ReadAsStringAsync().Result;
            }
        }
    }
}
