/*
 * The result type returned throughout the library. IsSuccess starts as true, so a result built
 * without arguments is a success, and failures come from the (false, message) constructor. The
 * generic form adds one Content and two lists, Datas and DataBytes, which are created empty for
 * each result and cannot be replaced. S7Plc fills Datas with reply bytes.
 */
using System.Collections.Generic;

namespace WellaVia.Utilities.Results
{
    /// <summary>
    /// 操作结果，新建的结果默认为成功
    /// </summary>
    public class PrirelinResult
    {
        public bool IsSuccess { get; set; } = true;

        public string Message { get; set; }

        public PrirelinResult()
        {
        }

        public PrirelinResult(bool isSuccess, string message)
        {
            IsSuccess = isSuccess;
            Message = message;
        }

        public static PrirelinResult<T> CreateSuccessResult<T>(T content)
        {
            // Sets only Content; IsSuccess stays true from its default.
            return new PrirelinResult<T> { Content = content };
        }

        public static PrirelinResult<T> CreateFailedResult<T>(string message)
        {
            return new PrirelinResult<T>(false, message);
        }
    }

    /// <summary>
    /// 带数据的操作结果
    /// </summary>
    public class PrirelinResult<T> : PrirelinResult
    {
        public T Content { get; set; }

        /// <summary>
        /// 多个数据
        /// </summary>
        public List<T> Datas { get; } = new List<T>();

        /// <summary>
        /// 原始字节
        /// </summary>
        public List<byte> DataBytes { get; } = new List<byte>();

        public PrirelinResult()
        {
        }

        public PrirelinResult(bool isSuccess, string message) : base(isSuccess, message)
        {
        }
    }
}
