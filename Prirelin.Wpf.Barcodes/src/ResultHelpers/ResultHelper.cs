namespace Prirelin.Wpf.Barcodes.ResultHelpers
{
    /// <summary>
    /// 统一的API接口结果助手
    /// </summary>
    public class ResultHelper
    {
        /// <summary>
        /// 返回成功
        /// </summary>
        /// <param name="result">数据内容</param>
        /// <param name="msg">信息</param>
        /// <returns>返回成功对象</returns>
        public static ApiResult Success(object result, string msg = null)
        {
            // Success stays true even when result is null; callers must check Success, not Result.
            return new ApiResult { Success = true, Result = result, Msg = msg };
        }

        /// <summary>
        /// 返回失败
        /// </summary>
        /// <param name="msg">失败信息</param>
        /// <returns>返回一个失败的对象</returns>
        public static ApiResult Failed(string msg)
        {
            // Result is always null on failure, so only Msg carries the reason.
            return new ApiResult { Success = false, Result = null, Msg = msg };
        }

        /// <summary>
        /// 返回失败
        /// </summary>
        /// <param name="msg">失败信息</param>
        /// <returns>返回一个失败的对象</returns>
        public static ApiResult Error(string msg)
        {
            // Builds the same object as Failed; both set Success to false with a null Result.
            return new ApiResult { Success = false, Result = null, Msg = msg };
        }
    }
}
