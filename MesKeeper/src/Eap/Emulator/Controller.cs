/*
 * Answers virtual ID requests on a fixed URL path. The public GetVirtualID matches the path, reads
 * barcode and workstation from path segments, asks the private resolver, and replies through
 * RespondVirtualID whether the lookup worked or failed. The resolver reloads the config on each
 * request, then reads a string from the matching workstation's PLC with up to five attempts under
 * a lock keyed by IP and port. Failing a match, it calls the backup HTTP URL with {barcode} and
 * {wks} placeholders filled in.
 */
using Apewer;
using Apewer.Source;
using Apewer.Web;
using System;

namespace MesKeeper.Eap.Emulator
{
    public class Controller
    {

        /// <summary>
        /// Returns Break when the path matched and a reply was written, and Continue otherwise,
        /// leaving the response untouched.
        /// </summary>
        public static JumpStatement GetVirtualID(Apewer.Web.ApiRequest request, Apewer.Web.ApiResponse response)
        {

            // 路径：/api/virtualidapi/getvirtualid/barcode/WKSID

            // 路径中含有 /api/virtualidapi/getvirtualid/
            if (request.Url.AbsolutePath.Lower().StartsWith("/api/virtualidapi/getvirtualid/"))
            {

                // 读取路径中的参数。
                string barcode = ApiUtility.Segmental(request, 4, false);
                // Segments 4 and 5 supply the barcode and the workstation ID, in the order shown
                // in the path comment above.
                string wks = ApiUtility.Segmental(request, 5, false);

                try
                {
                    // Every failure here, including a missing or bad config file, becomes a normal
                    // reply with no ID and the error text as its message.
                    string vid = GetVirtualID(barcode, wks);
                    RespondVirtualID(response, vid, wks, barcode, "Read succeed.");
                }
                catch (Exception error)
                {
                    RespondVirtualID(response, null, wks, barcode, error.Message);
                }

                return JumpStatement.Break;
            }

            return JumpStatement.Continue;
        }

        /// <summary>
        /// Only the first workstation whose ID matches is tried. If it fails after its retries, the
        /// method throws without calling the backup URL. The backup is only used when no
        /// workstation matches. Throws if neither source is configured.
        /// </summary>
        private static string GetVirtualID(string barcode, string wks)
        {
            // 加载配置文件。
            ConfigFile configFile = ConfigFile.Load();
            //
            if (configFile.VirtualID == null) { throw new Exception("配置文件中未提供 VirtualID 属性。"); }
            //
            if (configFile.VirtualID.Workstations.NotEmpty())
            {
                // Null entries are skipped, and workstation IDs are compared as exact,
                // case-sensitive strings.
                foreach (Workstation workstation in configFile.VirtualID.Workstations)
                {
                    if (workstation == null) { continue; }

                    if (workstation.WksId != wks) { continue; }

                    // 用于锁定检索的 key。
                    string connectionKey = workstation.IP + ":" + workstation.Port;

                    // 重复 5 次尝试检索虚拟 Id。
                    int retry = 5;
                    // The worst case is 5 attempts with 4 pauses of 300 ms, so 1.2 s of waiting
                    // plus connection time.
                    for (int t = 1; t <= retry; t++)
                    {
                        try
                        {
                            // 先锁定，再执行代码，确保 Read 方法不会在同一时间被同一条做码机执行。
                            string virtualId = StringLocker.InLock(connectionKey, () =>
                            {
                                // A fresh connection is opened on each attempt, and the string at
                                // Address is read with the configured Length.
                                return PlcComm.Connection.Use(
                                    workstation.Protocol,
                                    workstation.IP,
                                    workstation.Port,
                                    workstation.PlcName, (conn) => conn.String(workstation.Address, workstation.Length));
                            });
                            //
                            if (virtualId.NotEmpty())
                            {
                                // An empty read counts as a failed attempt and falls through to
                                // the pause and retry.
                                Apewer.Logger.Write("EapEmulator", "GetVirtualID", $"从 PLC【{connectionKey}】获取成功。", $"VID = {virtualId}", $"Wks = {wks}", $"Barcode = {barcode}");
                                return virtualId;
                            }
                        }
                        catch (Exception error)
                        {
                            Apewer.Logger.Write("EapEmulator", "GetVirtualID", $"从 PLC【{connectionKey}】获取失败。", $"Wks = {wks}", $"Barcode = {barcode}", error.Message);
                        }
                        // 每次 PLC 连接失败、或读取结果为空都执行到这里，暂停 300 毫秒后重试。
                        if (t < retry) { System.Threading.Thread.Sleep(300); }
                    }

                    // 重试完成后仍没有结果，抛异常。
                    Logger.Write("EapEmulator", "GetVirtualID", $"从 PLC【{connectionKey}】获取失败。", $"Wks = {wks}", $"Barcode = {barcode}", "已完成尝试循环。");
                    throw new Exception($"从 PLC【{connectionKey}】获取失败，没有值。");
                }
            }

            // Every "{barcode}" and "{wks}" in the URL is replaced before a GET with a 5000 ms
            // timeout.
            if (configFile.VirtualID.BackupUrl.NotEmpty())
            {
                // 执行 GET 请求。
                var response = Apewer.NetworkUtility.HttpGet(configFile.VirtualID.BackupUrl.Replace("{barcode}", barcode).Replace("{wks}", wks), 5000);
                string responseText = response.ResponseData.Text();
                //
                Logger.Write("EapEmulator", "GetVirtualID", $"已调用备用接口。", $"Wks = {wks}", $"Barcode = {barcode}", responseText);
                //
                string responseCode = response.ResponseStatus;
                // The status is compared as the string "200"; any other status throws after the
                // response has been logged.
                if (responseCode != "200")
                {
                    throw new Exception($"访问备用接口失败。（Status = {responseCode}）");
                }
                //
                Json responseJson = Apewer.Json.From(responseText).GetProperty("data");
                if (!(responseJson is null))
                {
                    if (responseJson["success"].Boolean())
                    {
                        Json resultJson = responseJson.GetProperty("result");
                        if (resultJson)
                        {
                            string vid = resultJson["virtualId"];
                            //
                            if (vid.NotEmpty()) { return vid; }
                            //
                        }
                    }
                    else
                    {
                        // The backup's msg is used only when success is false; an empty msg falls
                        // through to the generic failure.
                        string msg = responseJson["msg"];
                        if (msg.NotEmpty()) { throw new Exception(msg); }
                        //
                    }
                }
                //
                throw new Exception("从备用接口获取失败，没有值。");
            }

            // Reached when no workstation matched and no backup URL is set.
            throw new Exception($"未找到工位【{wks}】，且配置文件中未提供备用接口。");
        }

        /// <summary>
        /// The workstation ID is reported as equipmentCode, and the body always carries Status 200,
        /// whatever the outcome.
        /// </summary>
        private static void RespondVirtualID(Apewer.Web.ApiResponse response, string virtualId, string equipmentCode, string barcode, string msg)
        {
            // Success depends only on whether an ID was found, so a failed lookup still carries
            // its message with a null Result.
            bool success = virtualId.NotEmpty();
            //
            object result = virtualId.IsEmpty() ? null : new
            {
                equipmentCode,
                virtualId,
                barcode
            };
            //
            var data = new
            {
                Status = 200,
                Body = new
                {
                    Success = success,
                    Result = result,
                    Message = msg,
                    Details = (string)null
                },
                Gzip = true,
                Error = (string)null,
                Trace = (string)null,
                Timestamp = Extensions.Stamp(DateTime.Now)
            };
            //
            response.Text(Apewer.Json.From(data), "application/json");
        }
    }
}
