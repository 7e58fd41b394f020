namespace Prirelin.Net.Repositories
{
    /// <summary>
    /// Untyped result; callers must cast Result.
    /// </summary>
    public  class ApiResult
    {

        public bool Success { get; set; }

        public object Result { get; set; }

        public string? Msg { get; set; }

        /// <summary>
        /// 额外携带的值
        /// </summary>
        public object? OValue { get; set; }
    }

    /// <summary>
    /// Same shape as ApiResult, with Result typed as T.
    /// </summary>
    public class ApiResult<T>
    { 

        public bool Success { get; set; }

        public T? Result { get; set; }

        public string? Msg { get; set; }

        /// <summary>
        /// 额外携带的值
        /// </summary>
        public object? OValue { get; set; }
    }





    /// <summary>
    /// 分页类
    /// </summary>
    public class PageInfo<T>
    {
        /// <summary>
        /// 当前页
        /// </summary>
        public long PageIndex { get; set; }

        /// <summary>
        /// 分页数
        /// </summary>
        public long PageSize { get; set; }

        /// <summary>
        /// 总数
        /// </summary>
        public long Total { get; set; }

        /// <summary>
        /// Row或其List数据集合
        /// </summary>
        public T Data { get; set; }
    }


    /// <summary>
    /// Failed and Error build identical results; the outcome only differs by message.
    /// </summary>
    public class ResultHelper
    {

        /// <summary>
        /// 成功消息返回
        /// </summary>
        /// <param name="result">数据</param>
        /// <param name="msg">消息</param>
        /// <returns></returns>
        public static ApiResult Success(object result,string msg=null)
        {
            return new ApiResult() { Success=true, Result = result, Msg=msg};
        }

        /// <summary>
        /// 失败消息
        /// </summary>
        /// <param name="msg">消息</param>
        /// <returns></returns>
        public static ApiResult Failed(string msg)
        {
            // Result is always null on failure, so callers should test Success before reading it.
            return new ApiResult() { Success=false,Result = null, Msg = msg };
        }
       
        /// <summary>
        /// 异常
        /// </summary>
        /// <param name="msg">消息</param>
        /// <returns></returns>
        public static ApiResult Error( string msg)
        {
            return new ApiResult() { Success=false,  Result = null, Msg = msg };
        }
    }
}
