/*
 * An error that carries only a message. S7Address throws it for addresses it cannot parse.
 */
using System;

namespace WellaVia.Utilities.Exceptions
{
    /// <summary>
    /// 通讯库内部的错误，例如无法解析的地址
    /// </summary>
    public class PrirelinException : Exception
    {
        public PrirelinException(string message) : base(message)
        {
        }
    }
}
