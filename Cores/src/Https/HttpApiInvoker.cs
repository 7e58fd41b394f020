/*
 * Sends GET, JSON POST and multipart file-upload requests and returns each response body as a
 * string. Each call resolves IHttpClientFactory from the injected ServiceProvider and creates a
 * fresh client. The client gets the caller's timeout, or 5 seconds for GET and POST and 3 seconds
 * for uploads.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Cores.Https
{
    /// <summary>
    /// 基于httpClient的请求带有一个连接池，设置有请求超时时间，防止数据库堵塞后的雪崩
    /// </summary>
    public class HttpApiInvoker : IHttpApiInvoker
    {
        /// <summary>
        /// This provider must have AddHttpClient registered, or GetRequiredService throws on every
        /// call.
        /// </summary>
        private readonly ServiceProvider _provider;

        public HttpApiInvoker(ServiceProvider provider)
        {
            _provider = provider;
        }

        public async Task<string> InvokeGetApi(string url, TimeSpan? timeout = null)
        {
            try
            {
                var factory = _provider.GetRequiredService<IHttpClientFactory>();
                using (HttpClient client = factory.CreateClient())
                {
                    client.Timeout = timeout ?? TimeSpan.FromSeconds(5);
                    var request = new HttpRequestMessage();
                    request.Method = HttpMethod.Get;
                    request.RequestUri = new Uri(url);
                    // The caller's thread is free while the request runs. The status code is not
                    // checked, so error bodies come back as normal text.
                    return await (await client.SendAsync(request)).Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception that carries only the original
                // message, so callers cannot tell timeouts from other errors by type.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// The data is serialized with Json.NET, so null is sent as the body "null". The status
        /// code is not checked. Exceptions propagate unchanged here, unlike in the GET and upload
        /// methods.
        /// </summary>
        public async Task<string> InvokePostApi(string url, object data, TimeSpan? timeout = null)
        {
            var factory = _provider.GetRequiredService<IHttpClientFactory>();
            var client = factory.CreateClient();
            try
            {
                client.Timeout = timeout ?? TimeSpan.FromSeconds(5);
                var request = new HttpRequestMessage();
                request.Content = new StringContent(JsonConvert.SerializeObject(data));
                request.Method = HttpMethod.Post;
                request.RequestUri = new Uri(url);
                // This replaces the content type that StringContent sets by default. The new value
                // carries no charset parameter.
                request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var response = await client.SendAsync(request);
                return await response.Content.ReadAsStringAsync();
            }

            finally
            {
                client?.Dispose();
            }
        }

        /// <summary>
        /// This blocks the calling thread until the upload finishes.
        /// </summary>
        public string InvokePostFileApi(string url, string filePath, TimeSpan? timeout = null)
        {
            try
            {
                var factory = _provider.GetRequiredService<IHttpClientFactory>();
                using (var httpClient = factory.CreateClient())
                {
                    if (timeout.HasValue)
                        httpClient.Timeout = timeout.Value;
                    else
                        httpClient.Timeout = TimeSpan.FromSeconds(3);
                    var filename = Path.GetFileName(filePath);
                    // A missing file fails before any request is sent. The exception is then
                    // rewrapped by the catch below.
                    if (!File.Exists(filePath))
                        throw new Exception($"文件{filename}不存在");

                    // The whole file is read into memory, so memory use grows with the file size.
                    var fileContent = new ByteArrayContent(File.ReadAllBytes(filePath));
                    fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = "file",
                        FileName = filename
                    };

                    var formData = new MultipartFormDataContent
                    {
                        fileContent
                    };

                    var response = httpClient.PostAsync(url, formData).GetAwaiter().GetResult();
                    // Any non-2xx status throws here and reaches the caller as a plain Exception
                    // with the same message.
                    response.EnsureSuccessStatusCode();
                    return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
    }
}
