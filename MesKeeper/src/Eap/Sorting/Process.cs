/*
 * Drives one sorting cycle and records it as a single ProcessLog. The constructor loads the config
 * and stamps the start time. GetGradingInfo asks MES for a position, WritePosition writes that
 * position to the PLC and checks it, and WriteComplete marks success. Dispose stamps the end time
 * and inserts the log into the database. Each step runs inside InTry, which on failure sets
 * Success to 0, records and shows the error, then rethrows. The log is shared state filled in step
 * by step, so the barcode set first appears in later tips and in the saved record.
 */
using MesKeeper.Eap.Sorting;
using Apewer.Source;
using System;
using System.Linq;

namespace MesKeeper.Eap.Sorting
{
    internal sealed class Process : IDisposable
    {

        ConfigFile Config { get; set; }

        ProcessLog Log { get; set; }

        public Process()
        {
            Config = ConfigFile.Load();
            //
            if (Config == null) { throw new Exception("读取本地配置文件失败。"); }
            //
            Log = new ProcessLog();
            //
            Log.StampBegin = Extensions.Stamp(DateTime.Now);
            //
            Log.Line = Config.Line;
        }

        /// <summary>
        /// The log is saved even when a step failed; Insert returns error text, and an empty result
        /// means it was stored.
        /// </summary>
        public void Dispose()
        {
            //
            Log.StampEnd = Extensions.Stamp(DateTime.Now);
            //
            using (Database database = new Database())
            {
                string save = database.Insert(Log);
                if (save.IsEmpty())
                {
                    Apewer.Logger.Write("EapSorting", "SaveLog", "OK", Apewer.Json.From(Log).ToString());
                }
                else
                {
                    Apewer.Logger.Write("EapSorting", "SaveLog", "Error", save, Apewer.Json.From(Log).ToString());
                }
            }
        }

        /// <summary>
        /// Wraps an action as a function returning null, so both forms share the same error
        /// handling.
        /// </summary>
        private void InTry(System.Action action)
        {
            InTry<object>(() =>
            {
                action();
                return null;
            });
        }

        /// <summary>
        /// Success only clears Message and never sets Success; that happens in WriteComplete alone.
        /// </summary>
        private T InTry<T>(Func<T> func)
        {
            try
            {
                T value = func();
                //
                Log.Message = null;
                //
                return value;
            }
            catch (Exception error)
            {
                Log.Success = 0;
                //
                Log.Message = error.Message;
                //
                Apewer.Logger.Write("EapSorting", "InTry", error.GetType(), error.Message);
                //
                Program.ShowTip("EapSorting: " + Log?.Barcode, error.Message);
                //
                throw;
            }
        }

        /// <summary>
        /// Posts {Barcode, Line, Extra:[]} as JSON with a 20 s timeout, and returns the grading
        /// position as text.
        /// </summary>
        public string GetGradingInfo(string barcode)
        {
            return InTry(() =>
            {
                Log.Barcode = barcode;
                //
                string url = Config.GetGradingInfo;
                if (url.IsEmpty()) { throw new Exception("配置文件中未设置 MES 接口地址。"); }
                //
                string line = Config.Line;
                if (line.IsEmpty()) { throw new Exception("配置文件中未设置线别。"); }
                //
                string contentString = Apewer.Json.From(new { Barcode = barcode, Line = line, Extra = new object[0] }).ToString();
                //
                var response = Apewer.NetworkUtility.HttpPost(url, contentString, 20000, "application/json");
                string responseText = response.ResponseData.Text();
                //
                Apewer.Logger.Write("EapSorting", "GetGradingInfo", url, contentString, responseText);
                //
                Apewer.Json responseJson = Apewer.Json.From(responseText);
                // When the body is not usable JSON, the transport exception is preferred over the
                // generic message.
                if (!responseJson)
                {
                    if (response.Exception != null) { throw response.Exception; }
                    throw new Exception("调用 MES 分档接口失败：没有响应内容。");
                }
                else
                {
                    Apewer.Json responseData = responseJson.GetProperty("data");
                    if (responseData is null)
                    {
                        string msg = responseJson["msg"];
                        if (msg.NotEmpty()) { throw new Exception(msg); }
                        else { throw new Exception("调用 MES 分档接口失败：没有 data 数据。"); }
                        //
                    }
                    else
                    {
                        // Only the part before the first '|' is returned, so "3|A" gives "3" and
                        // "3" stays "3".
                        string sepPos = responseData["sep_pos"];
                        if (sepPos.NotEmpty())
                        {
                            sepPos = sepPos.Split('|').First();
                            return sepPos;
                        }
                        //
                        string error = responseData["err"];
                        // An err equal to the text "null" is treated as no error.
                        if (error != "null" && error.NotEmpty()) { throw new Exception(error); }
                        //
                        throw new Exception("MES 没有返回 sep_pos 数据。");
                    }
                }
            });
        }

        /// <summary>
        /// Writes the position to the PLC and reads it back to confirm, retrying on error or
        /// mismatch.
        /// </summary>
        public void WritePosition(int position)
        {
            InTry(() =>
            {
                Log.Position = position;
                //

                PlcVariable plc = Config.PlcPosition;
                // The PLC connection is opened only after this check, so a missing setting fails
                // without touching the PLC.
                if (plc == null) { throw new Exception("配置文件中未设置档位变量。"); }
                //
                PlcComm.Connection.Use(plc.PlcProtocol, plc.PlcIP, plc.PlcPort, plc.PlcName, (conn) =>
                {
                    // 重复 5 次尝试写入。
                    for (int t = 0; t < 6; t++)
                    {
                        // Waits 500 ms before every attempt except the first.
                        if (t > 0)
                        {
                            Apewer.RuntimeUtility.Sleep(500);
                        }
                        //
                        try
                        {
                            // The int is cast to short, so 70000 is written as 4464; the read-back
                            // then differs from 70000 and throws.
                            conn.Write(plc.Address, (short)position, false);
                            //
                            var value = conn.Int16(plc.Address);
                            // Reading the address back confirms that the PLC actually holds the
                            // value.
                            if (value != position)
                            {
                                throw new Exception($"读取值【{value}】与写入值【{position}】不符。");
                            }
                            else
                            {
                                Apewer.Logger.Write("EapSorting", "WritePosition", "OK", "Address = " + plc.Address, $"Value = {position}");
                            }
                        }
                        catch (Exception error)
                        {
                            // Each failed attempt is logged; only the last one rethrows, and
                            // earlier ones go on to the next pass.
                            Apewer.Logger.Write("EapSorting", "WritePosition", "Error", error.Message, "Address = " + plc.Address, $"Value = {position}");
                            //
                            if (t == 5) { throw; }
                            else { continue; }
                        }
                        // Reached only after a confirmed write, which ends the retry loop.
                        break;
                    }

                });
            });
        }

        public void WriteComplete()
        {
            InTry(() =>
            {
                // Success is set to 1 only here, so a cycle that never reaches this step is saved
                // with its default value or 0.
                Log.Success = 1;
                //
                Program.ShowTip("EapSorting Completed", $"{Log.Barcode} => {Log.Position}");
            });
        }
    }
}
