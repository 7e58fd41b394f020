namespace Prirelin.Wpf.Barcodes.ResultHelpers
{
    /// <summary>
    /// 定义一个通用类的结果返回
    /// </summary>
    public class ApiResult
    {
        /// <summary>
        /// 请求状态，true:请求成功，false:请求失败
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public object Result { get; set; }

        /// <summary>
        /// 响应消息
        /// </summary>
        public string Msg { get; set; }

        /// <summary>
        /// 其他返回对象
        /// </summary>
        public object OValue { get; set; }
    }


    /// <summary>
    /// 定义一个通用类的结果返回，T为具体对象类
    /// </summary>
    public class ApiResult<T>
    {
        /// <summary>
        /// 请求状态，true:请求成功，false:请求失败
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public T Result { get; set; }

        /// <summary>
        /// 响应消息
        /// </summary>
        public string Msg { get; set; }

        /// <summary>
        /// 其他返回对象
        /// </summary>
        public object OValue { get; set; }
    }
}
