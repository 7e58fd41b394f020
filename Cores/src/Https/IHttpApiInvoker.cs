using System;
using System.Threading.Tasks;

namespace Cores.Https
{
    /// <summary>
    /// HttpClient API 调用联口
    /// </summary>
    public interface IHttpApiInvoker
    {
        /// <summary>
        /// 调用Get API
        /// </summary>
        /// <param name="url">请求Url</param>
        /// <param name="timeout">请求超时</param>
        /// <returns>接口返回结果</returns>
        Task<string> InvokeGetApi(string url, TimeSpan? timeout = null);

        /// <summary>
        /// 调用Post API
        /// </summary>
        /// <param name="url">请求Url</param>
        /// <param name="data">请求参数</param>
        /// <param name="timeout">请求超时</param>
        /// <returns>接口返回结果</returns>
        Task<string> InvokePostApi(string url, object data, TimeSpan? timeout = null);

        /// <summary>
        /// 调用Post API
        /// </summary>
        /// <param name="url">请求Url</param>
        /// <param name="filePath">请求参数</param>
        /// <param name="timeout">请求超时</param>
        /// <returns>接口返回结果</returns>
        string InvokePostFileApi(string url, string filePath, TimeSpan? timeout = null);
    }
}
