/*
 * Sends a GET and returns the body with no status check. Each call uses a new HttpClient that is
 * disposed afterwards.
 */
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Prirelin.Wpf.Barcodes.HttpsExtends
{
    public class HttpHelper
    {
        public async Task<string> HttpGet(string url)
        {
            var httpClient = new HttpClient();
            try
            {
                var request = new HttpRequestMessage();

                request.Method = HttpMethod.Get;

                request.RequestUri = new Uri(url);
                var response = await httpClient.SendAsync(request);
                return await response.Content.ReadAsStringAsync();
            }
            finally
            {
                httpClient?.Dispose();
            }
        }
    }
}
