/*
 * Speaks Modbus TCP through a communication unit that Connect validates, creates and reuses per
 * endpoint. The public Read and Write turn a text address into a function code and start address,
 * let a caller's code from 1 to 255 override it, and dispatch to the base class's coil and
 * register helpers. The protected Read and Write overrides do the framing: they put a 6-byte
 * header with a rolling transaction id in front of the PDU, send it, strip the header from the
 * reply and turn an exception reply into a failed result. ReadRegistersAsync builds the same frame
 * but hands its result to a callback.
 */
using WellaVia.Cores;
using WellaVia.ModbusComs.ModbusUtil;
using WellaVia.Utilities.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;

namespace WellaVia.ModbusComs
{
    /// <summary>
    /// Modbus Tcp
    /// </summary>
    public class ModbusTcp : ModbusBase, ICommDevice
    {
        /// <summary>
        /// Transaction id shared by the synchronous read, the write and the async read; each
        /// request increments it and wraps it into 0..65535 before it fills the first two header
        /// bytes.
        /// </summary>
        private int _tid;

        /// <summary>
        /// Options from the last Connect call; the reads and writes take the slave id from here.
        /// </summary>
        public ConnectionOptions Options { get; private set; }
        /// <summary>
        /// 当前连接状态
        /// </summary>
        public bool IsConnected => _commUnit != null && _commUnit.IsConnected;
        public ModbusTcp()
        {
        }

        /// <summary>
        /// 连接
        /// </summary>
        /// <param name="connectionOptions"></param>
        /// <returns></returns>
        public PrirelinResult Connect(ConnectionOptions connectionOptions)
        {
            PrirelinResult resultModel = new PrirelinResult();
            // Captured before Options is replaced so the reuse check below can compare the old
            // endpoint with the new one; Options itself is replaced even when the IP or port check
            // then fails.
            var previous = Options;
            Options = connectionOptions;
            // IPAddress.TryParse accepts only a literal address, so a host name is rejected here
            // just as an empty string is.
            if (string.IsNullOrEmpty(Options.Ip) || !IPAddress.TryParse(Options.Ip, out _))
            {
                resultModel.IsSuccess = false;
                resultModel.Message = $"Ip[{Options.Ip}]为空或者格式不正确";
                return resultModel;
            }
            // Ports 0 through 65535 pass; only values outside the 16-bit range are rejected.
            if(Options.Port<0 || Options.Port > 65535)
            {
                resultModel.IsSuccess = false;
                resultModel.Message = $"Port[{Options.Port}]不正确";
                return resultModel;
            }

            // An existing live connection to the same IP and port is kept and reported as
            // success; the new options (e.g. the slave id) apply to it.
            if (IsConnected && previous.Ip == Options.Ip && previous.Port == Options.Port)
            {
                resultModel.IsSuccess = true;
                resultModel.Message = $"Modbus【{Options.Ip}:{Options.Port}】的连接已经在线，不需要重复连接";
                return resultModel;
            }

            // A new communication unit replaces any previous one, which is closed first.
            _commUnit?.Close();
            // The new unit is built from the current options, and its Open result, success or
            // failure, is what Connect returns.
            _commUnit = new CommUnitModbusTcp(Options);
            return _commUnit.Open(Options.ConnectTimeout);
        }

        /// <summary>
        /// 断开
        /// </summary>
        public void Disconnect()
        {
            // Only closes the unit; _commUnit and Options stay set.
            _commUnit?.Close();
        }
        /// <summary>
        /// 根据地址、读取长度读取值，可使用指定的功能码强行读取
        /// </summary>
        /// <param name="address"></param>
        /// <param name="count"></param>
        /// <param name="funcCode">功能码</param>
        /// <returns></returns>
        public PrirelinResult<byte> Read(string address, ushort count, int funcCode)
        {
            PrirelinResult<byte> result = new PrirelinResult<byte>();
            result.IsSuccess = true;
            // AnalysisAddress yields the function code implied by the address together with the
            // numeric start address; an address it cannot parse fails before anything is sent.
            if (!AnalysisAddress(address, out var readFunc, out var startAddr))
            {
                result.IsSuccess = false;
                result.Message = "地址错误:" + address;
                return result;
            }
            // A funcCode from 1 to 255 overrides the code implied by the address; 0, negatives or
            // 256 and above fall back to it. For example funcCode 3 forces a register read on any
            // address, while 0 keeps the address's own code.
            byte funcCodeParma = (funcCode > 0 && funcCode < 256) ? (byte)funcCode : readFunc;
            switch (funcCodeParma)
            {
                // Codes 1 and 2 read coils as packed bytes from the parsed start address; codes 3
                // and 4 read registers and receive the address text itself. Any other code matches
                // no case, so the result prepared above is returned with nothing read.
                case 0x01:
                case 0x02:
                    {
                        result = ReadCoilsBytes(Options.SlaveId, funcCodeParma, startAddr, count);
                        break;
                    }
                case 0x03:
                case 0x04:
                    {
                        result = ReadRegisters<byte>(Options.SlaveId, address, count, funcCodeParma);
                        break;
                    }
            }
            return result;
        }
        /// <summary>
        /// 根据地址写入值，可使用指定的功能码强行写入
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        /// <param name="funcCode">功能码</param>
        /// <returns></returns>
        public PrirelinResult Write(string address, byte[] value, int funcCode)
        {
            PrirelinResult result = new PrirelinResult();
            result.IsSuccess = true;
            if (!AnalysisAddress(address, out var writeFunc, out ushort startAddr))
            {
                result.IsSuccess = false;
                result.Message = "地址错误:" + address;
                return result;
            }
            writeFunc = (funcCode > 0 && funcCode < 256) ? (byte)funcCode : writeFunc;
            switch (writeFunc)
            {
                case 0x01:
                case 0x02:
                case 0x05:
                case 0x0F:
                    {
                        List<bool> datas = new List<bool>();
                        // Each byte becomes one coil from its lowest bit only, so {0x01, 0x02,
                        // 0x03} writes true, false, true; the read codes 1 and 2 also go through
                        // WriteCoils here.
                        datas.AddRange(value.Select(m => (m & 0x01) == 0x01).ToList());
                        result = WriteCoils(Options.SlaveId, startAddr, datas);
                        break;
                    }
                // Read codes 3 and 4 pick the write form by size: one or two bytes fit a single
                // register, longer data goes through the multi-register write.
                case 0x03:
                case 0x04:
                    {
                        //写入一个寄存器
                        if (value.Count() <= 2)
                        {
                            result = WriteOneRegister<byte>(Options.SlaveId, startAddr, value.ToList());
                        }
                        else
                        {
                            result = WriteRegisters<byte>(Options.SlaveId, startAddr, value.ToList());
                        }
                        break;
                    }
                // An explicit code 6 or 16 is passed on to WriteRegisters as given, instead of the
                // form being chosen by data length.
                case 0x06:
                    {
                        result = WriteRegisters<byte>(Options.SlaveId, startAddr, value.ToList(), writeFunc);
                        break;
                    }
                case 0x10:
                    {
                        result = WriteRegisters<byte>(Options.SlaveId, startAddr, value.ToList(), writeFunc);
                        break;
                    }
                // Codes not listed fail without any request being sent.
                default:
                    {
                        result.IsSuccess = false;
                        result.Message = $"不支持的写功能码:{writeFunc}";
                        break;
                    }
            }
            return result;
        }
        /// <summary>
        /// 利用功能码读取指定的Plc的寄存器的值
        /// </summary>
        /// <param name="slaveNum">设备站号</param>
        /// <param name="funcCode">功能码</param>
        /// <param name="startAddr">起始地址</param>
        /// <param name="count">寄存器数量</param>
        /// <param name="respLen">返回的总字节数</param>
        /// <returns></returns>
        protected override PrirelinResult<List<byte>> Read(byte slaveNum, byte funcCode, ushort startAddr, ushort count, ushort respLen)
        {
            // The frame built below is the transaction id (2 bytes, high byte first), protocol id
            // 0 (2 bytes) and the PDU length (2 bytes), followed by the PDU itself.
            var pdu = CreateReadPDU(slaveNum, funcCode, startAddr, count);
            List<byte> request = new List<byte>();
            _tid++;
            // Wrapping keeps the id within two bytes: after 65535 the increment gives 65536, which
            // becomes 0 and is sent as 0x00 0x00; an id of 301 is sent as 0x01 0x2D.
            _tid = _tid % 65536;
            request.Add((byte)(_tid / 256));
            request.Add((byte)(_tid % 256));
            request.Add(0);
            request.Add(0);
            request.Add((byte)(pdu.Count / 256));
            request.Add((byte)(pdu.Count % 256));
            request.AddRange(pdu);
            var sendResult = _commUnit.SendAndReceive(request);
            if (!sendResult.IsSuccess)
            {
                return PrirelinResult.CreateFailedResult<List<byte>>(sendResult.Message);
            }
            // Nine bytes is the 6-byte header plus three more, the least the indexing below needs.
            if (sendResult.Datas == null || sendResult.Datas.Count < 9)
            {
                return PrirelinResult.CreateFailedResult<List<byte>>("响应数据长度不足");
            }
            // With the header dropped, index 0 is the unit id, index 1 the function code and index
            // 2 the byte count or exception code, so data starts at index 3.
            sendResult.Datas.RemoveRange(0, 6);
            // A function byte above 0x80 marks an exception reply; the code after it is looked up
            // in ModbusErrors for the message.
            if (sendResult.Datas[1] > 0x80)//错误码
            {
                byte errCode = sendResult.Datas[2];
                return PrirelinResult.CreateFailedResult<List<byte>>(ModbusErrors.Errors[errCode]);
            }
            else
            {
                //请求有响应
                return PrirelinResult.CreateSuccessResult(sendResult.Datas.GetRange(3, sendResult.Datas.Count - 3));
            }
        }
        /// <summary>
        /// 写入寄存器数据
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        protected override PrirelinResult<bool> Write(List<byte> bytes)
        {
            // Starts as success and only changes to a failure on one of the checks below.
            PrirelinResult<bool> result = PrirelinResult.CreateSuccessResult(true);
            List<byte> request = new List<byte>();
            _tid++;
            _tid = _tid % 65536;
            request.Add((byte)(_tid / 256));
            request.Add((byte)(_tid % 256));
            request.Add(0);
            request.Add(0);
            request.Add((byte)(bytes.Count / 256));
            request.Add((byte)(bytes.Count % 256));
            request.AddRange(bytes);
            // The unit is opened with a timeout of 100 before every write; a failure there ends
            // the write with Open's message.
            var openResult = _commUnit.Open(100);
            if (!openResult.IsSuccess)
            {
                result.IsSuccess = false;
                result.Message = openResult.Message;
                return result;
            }
            var sendResult = _commUnit.SendAndReceive(request);//由于功能码不同这里返回值也不同，这里不做校验
            if (!sendResult.IsSuccess)
            {
                result.IsSuccess = false;
                result.Message = sendResult.Message;
                return result;
            }
            // Same length and exception checks as the synchronous read, so a write reply is judged
            // only by its function byte.
            if (sendResult.Datas == null || sendResult.Datas.Count < 9)
            {
                result.IsSuccess = false;
                result.Message = "响应数据长度不足";
                return result;
            }
            sendResult.Datas.RemoveRange(0, 6);
            if (sendResult.Datas[1] > 0x80)//错误码
            {
                byte errCode = sendResult.Datas[2];
                result.IsSuccess = false;
                result.Message = ModbusErrors.Errors[errCode];
                return result;
            }
            return result;
        }
        /// <summary>
        /// 使用异步Tcp方式访问Modbus
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="slaveNum">站号</param>
        /// <param name="funcCode">功能码</param>
        /// <param name="startAddr">起始地址</param>
        /// <param name="count">数量</param>
        /// <param name="callbackt">完成操作的回调方法</param>
        /// <exception cref="Exception"></exception>
        public void ReadRegistersAsync<T>(byte slaveNum, byte funcCode, ushort startAddr, ushort count, Action<PrirelinResult<T>> callbackt)
        {
            // Created before sending and filled inside the callback, so the same instance serves
            // the open-failure path and the success path.
            PrirelinResult<T> result = new PrirelinResult<T>();

            // The register count is derived from the size of T (a bool counts as one byte), rounded
            // up; reading 4 floats gives 8 registers, 3 bytes give 2.
            int size = typeof(T) == typeof(bool) ? 1 : Marshal.SizeOf(typeof(T));
            var pdu = CreateReadPDU(slaveNum, funcCode, startAddr, (ushort)((count * size + 1) / 2));
            List<byte> request = new List<byte>();
            _tid++;
            _tid = _tid % 65536;
            request.Add((byte)(_tid / 256));
            request.Add((byte)(_tid % 256));
            request.Add(0);
            request.Add(0);
            request.Add((byte)(pdu.Count / 256));
            request.Add((byte)(pdu.Count % 256));
            request.AddRange(pdu);
            // Same opening step as the write; if it fails, the callback runs at once on the
            // calling thread with the failure.
            var openResult = _commUnit.Open(100);
            if (openResult.IsSuccess)
            {
                (_commUnit as CommUnitModbusTcp).SendAsync(request, resp =>
                {
                    // A failed send, a short reply or an exception reply reaches callbackt as a
                    // failed result, as an open failure does.
                    if (!resp.IsSuccess)
                    {
                        callbackt?.Invoke(PrirelinResult.CreateFailedResult<T>(resp.Message));
                        return;
                    }
                    if (resp.Datas == null || resp.Datas.Count < 9)
                    {
                        callbackt?.Invoke(PrirelinResult.CreateFailedResult<T>("响应数据长度不足"));
                        return;
                    }
                    resp.Datas.RemoveRange(0, 6);
                    if (resp.Datas[1] > 0x80)//错误码
                    {
                        byte errCode = resp.Datas[2];
                        callbackt?.Invoke(PrirelinResult.CreateFailedResult<T>(ModbusErrors.Errors[errCode]));
                    }
                    else
                    {
                        //将结果返回
                        var ds = resp.Datas.GetRange(3, resp.Datas.Count - 3);
                        // Raw register bytes go to DataBytes, decoded values to Datas; Take(count)
                        // drops values decoded from the extra half register, since 3 bytes request
                        // 2 registers and 4 bytes come back.
                        result.DataBytes.AddRange(ds);
                        result.Datas.AddRange(ReadValuesByBytes<T>(ds).Take(count));
                        callbackt?.Invoke(result);
                    }
                });
            }
            else
            {
                result.IsSuccess = false;
                result.Message = openResult.Message;
                callbackt?.Invoke(result);
            }
        }
    }
}
