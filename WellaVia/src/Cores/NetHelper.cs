/*
 * Checks whether a host is reachable. It pings the host up to trialCount times and, when needTcp
 * is set, also requires a TCP connect to the port within the timeout. It returns true at the first
 * success and false once all tries fail. Each try blocks the caller. With the defaults, two failed
 * tries take about 2 s, from up to 500 ms for the ping plus 500 ms for the connect wait per try.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace WellaVia.Cores
{
    public static class NetHelper
    {
        /// <summary>
        /// Ping主机是否通讯
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="needTcp"></param>
        /// <param name="trialCount">重试次数</param>
        /// <param name="timeout">超时时间</param>
        /// <returns></returns>
        public static bool PintHost(string ip, int port, bool needTcp = false, int trialCount = 2, int timeout = 500)
        {
            var result = false;
            // If trialCount is 0 or less, no ping is sent and the result is false.
            for (var i = 0; i < trialCount; i++)
            {
                using (var ping = new Ping())
                {
                    var reply = ping.SendPingAsync(ip, timeout).GetAwaiter().GetResult();
                    if (reply.Status == IPStatus.Success)
                    {
                        if (needTcp)
                        {
                            using (var tcp = new TcpClient())
                            {
                                IAsyncResult connect = tcp.BeginConnect(ip, port, null, null);
                                // This waits at most timeout ms. If the connect is still pending,
                                // Connected stays false and the loop moves to the next try.
                                connect.AsyncWaitHandle.WaitOne(timeout, true);
                                if (tcp.Connected)
                                {
                                    result = true;
                                    break;
                                }

                                tcp.Close();
                                tcp.Dispose();
                            }
                        }
                        else
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }

            return result;
        }
    }
}
