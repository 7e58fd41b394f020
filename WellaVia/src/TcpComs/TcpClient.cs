/*
 * Front end for plain TCP that checks the connection options and hands all socket work to a
 * CommUnitTcp held as an ICommUnit. Connect builds a new unit only when the current one is not
 * online, closing any old unit first, and opens it within Options.ConnectTimeout. SendMsgc and
 * ReceiveMsg pass straight through to the unit and fail with "Tcp未连接" before the first Connect.
 */
using WellaVia.Cores;
using WellaVia.Utilities.Attributes;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;
using System.Net;

namespace WellaVia.TcpComs
{
    /// <summary>
    /// 基于Tcp协议的通信的读写服务类
    /// </summary>
    public class TcpClient: ICommDevice
    {
        private ICommUnit _commUnit;
        public ConnectionOptions Options { get;private set; }

        /// <summary>
        /// 当前是否在线
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _commUnit != null && _commUnit.IsConnected;
            }
        }
        public TcpClient()
        {

        }



        /// <summary>
        /// 连接
        /// </summary>
        /// <param name="connectionOptions">连接参数</param>
        /// <returns>连接结果</returns>
        public PrirelinResult Connect(ConnectionOptions connectionOptions)
        {
            PrirelinResult result = new PrirelinResult();

            Options = connectionOptions;
            // 检查IP是否合法
            if (string.IsNullOrEmpty(Options.Ip) || !IPAddress.TryParse(Options.Ip, out _))
            {
                result.IsSuccess = false;
                result.Message = "Ip[" + Options.Ip + "]为空或者格式不正确";
                return result;
            }
            // 检查Port是否合法
            if (Options.Port < 0 || Options.Port > 65535)
            {
                // Port 0 passes this check; only values below 0 or above 65535 are rejected.
                result.IsSuccess = false;
                result.Message = $"Port[{Options.Port}]不正确";
                return result;
            }

            // An online unit is kept even if the options now name another endpoint; the new
            // options are stored but not used until a later reconnect.
            if (IsConnected)
            {
                result.IsSuccess = true;
                result.Message = $"Tcp【{Options.Ip}:{Options.Port}】的连接已经在线，不需要重复连接";
                return result;
            }

            // Each call builds a new unit; the previous one is closed first.
            _commUnit?.Close();
            _commUnit = new CommUnitTcp(Options.Ip, Options.Port);
            // Options.ConnectTimeout bounds Open's whole retry loop; each single attempt inside it
            // waits up to the unit's own ConnectTimeout, which is 1000 ms by default.
            return _commUnit.Open(Options.ConnectTimeout);
        }

        public void Disconnect()
        {
            // Closes the unit but keeps the reference, so later sends and receives reach the
            // closed unit and fail there instead of with "Tcp未连接".
            _commUnit?.Close();
        }

        /// <summary>
        /// 发送报文
        /// </summary>
        /// <param name="bytes">发送的字节数组</param>
        /// <param name="timeout">超时时间</param>
        /// <returns></returns>
        public PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500)
        {
           if (_commUnit == null) return new PrirelinResult(false, "Tcp未连接");
           return _commUnit.SendMsgc(bytes, timeout);
        }

        /// <summary>
        /// 接收报文
        /// </summary>
        /// <returns></returns>
        public PrirelinResult<byte> ReceiveMsg(int timeout = 2000, int bytesLen = 1024)
        {
         if (_commUnit == null) return new PrirelinResult<byte>(false, "Tcp未连接");
         return _commUnit.ReceiveMsg(timeout, bytesLen);
        }
    }
}
