/*
 * Answers virtual-ID requests over HTTP. Controller.GetVirtualID checks the path, takes the
 * barcode and workstation ID from it, and writes a JSON reply. ConfigFile.Load rereads
 * EapEmulator.json on every request, and VirtualID and Workstation are the shapes that file is
 * read into. The lookup reads the first workstation entry whose ID matches from its PLC. It uses
 * the backup URL only when no entry matches. Every failure is thrown as an exception, and its
 * message comes back as data.msg with data.success false.
 */
using Apewer;
using Apewer.Network;
using Apewer.Web;
using PlcComm;
using System;
using System.IO;
using System.Threading;

namespace MesKeeper.EapEmulator
{
	/// <summary>
	/// 配置文件。
	/// </summary>
	[Serializable]
	public sealed class ConfigFile
	{
		/// <summary>
		/// 虚拟ID。
		/// </summary>
		public VirtualID VirtualID { get; set; }

		/// <summary>
		/// Each check throws its own message, so a missing, empty, non-JSON or unusable file can be
		/// told apart in the reply's msg.
		/// </summary>
		public static ConfigFile Load()
		{
			var configPath = Path.Combine(RuntimeUtility.ApplicationPath, "EapEmulator.json");
			if (!StorageUtility.FileExists(configPath))
			{
				throw new Exception("配置文件 EapEmulator.json 不存在。");
			}
			var configText = StorageUtility.ReadFile(configPath, true).Text();
			if (configText.IsEmpty())
			{
				throw new Exception("配置文件 EapEmulator.json 内容为空。");
			}
			var configJson = Json.From(configText);
			if (configJson == null)
			{
				throw new Exception("配置文件 EapEmulator.json 不是 JSON 格式。");
			}
			var config = configJson.Object<ConfigFile>(true);
			if (config == null)
			{
				throw new Exception("配置文件 EapEmulator.json 格式无效。");
			}
			return config;
		}
	}


	/// <summary>
	/// 控制器。
	/// </summary>
	public class Controller
	{
		/// <summary>
		/// Returns Break only for the virtual-ID path, so no later handler answers that request;
		/// any other path gets Continue and is left to other handlers.
		/// </summary>
		public static JumpStatement GetVirtualID(ApiRequest request, ApiResponse response)
		{
			if (request.Url.AbsolutePath.Lower().StartsWith("/api/virtualidapi/getvirtualid/"))
			{
				// Segments 4 and 5 of /api/virtualidapi/getvirtualid/{barcode}/{wks} hold the
				// barcode and the workstation ID.
				var barcode = request.Segmental(4);
				var wks = request.Segmental(5);
				try
				{
					var virtualId = GetVirtualID(barcode, wks);
					RespondVirtualID(response, virtualId, wks, barcode, "Read succeed.");
				}
				catch (Exception error)
				{
					RespondVirtualID(response, null, wks, barcode, error.Message);
				}
				return JumpStatement.Break;
			}
			return JumpStatement.Continue;
		}

		static string GetVirtualID(string barcode, string wks)
		{
			var config = ConfigFile.Load();
			if (config.VirtualID == null)
			{
				throw new Exception("配置文件中未提供 VirtualID 属性。");
			}
			
			// Once a matching entry is found, its loop either returns or throws. A second entry
			// with the same WksId is therefore never tried, and the backup URL is not reached.
			if (config.VirtualID.Workstations.NotEmpty())
			{
				foreach (var workstation in config.VirtualID.Workstations)
				{
					if (workstation == null) { continue; }
					if (workstation.WksId != wks) { continue; }
					// Reads that share this IP:port key run one at a time, even when they come
					// from different workstation entries.
					var endpoint = string.Format("{0}:{1}", workstation.IP, workstation.Port);

					var tryTimes = 5;
					// An empty read is retried the same way as an exception. Five attempts with
					// 300 ms between them add up to four sleeps, or 1.2 s, plus the connection
					// time.
					for (int i = 1; i <= tryTimes; i++)
					{
						try
						{
							var virtualId = StringLocker.InLock(endpoint, () => Connection.Use(
								protocol: workstation.Protocol,
								address: workstation.IP,
								port: workstation.Port,
								plcName: workstation.PlcName,
								function: (conn) => conn.String(workstation.Address, workstation.Length, null)));

							if (virtualId.NotEmpty())
							{
								Logger.Write("EapEmulator", "GetVirtualID", $"从 PLC【{endpoint}】获取成功。", "VID = " + virtualId, "Wks = " + wks, "Barcode = " + barcode);
								return virtualId;
							}
						}
						catch (Exception plcError)
						{
							Logger.Write("EapEmulator", "GetVirtualID", $"从 PLC【{endpoint}】获取失败。", "Wks = " + wks, "Barcode = " + barcode, plcError.Message);
						}
						if (i < tryTimes)
						{
							Thread.Sleep(300);
						}
					}

					Logger.Write("EapEmulator", "GetVirtualID", $"从 PLC【{endpoint}】获取失败。", "Wks = " + wks, "Barcode = " + barcode, "已完成尝试循环。");
					throw new Exception($"从 PLC【{endpoint}】获取失败，没有值。");
				}
			}

			if (config.VirtualID.BackupUrl.NotEmpty())
			{
				// Every {barcode} and {wks} in the URL is replaced with the raw value. The request
				// has a 5000 ms timeout.
				var url = config.VirtualID.BackupUrl.Replace("{barcode}", barcode).Replace("{wks}", wks);
				var http = NetworkUtility.HttpGet(url, 5000);
				var httpResponseText = http.ResponseData.Text();
				Logger.Write("EapEmulator", "GetVirtualID", "已调用备用接口。", "Wks = " + wks, "Barcode = " + barcode, httpResponseText);

				var status = http.ResponseStatus;
				// Any status other than "200", including an empty one, throws before the body is
				// read.
				if (status != "200")
				{
					throw new Exception("访问备用接口失败。（Status = " + status + "）");
				}

				// The expected body is data.success, data.result.virtualId and data.msg. If
				// success is true but virtualId is empty, or success is false but msg is empty,
				// the code falls through to the generic throw.
				var response = Json.From(httpResponseText).GetProperty("data");
				if (response != null)
				{
					if (response["success"].Boolean())
					{
						var result = response.GetProperty("result");
						if (result)
						{
							var virtualId = result["virtualId"];
							if (virtualId.NotEmpty())
							{
								return virtualId;
							}
						}
					}
					else
					{
						var msg = response["msg"];
						if (msg.NotEmpty())
						{
							throw new Exception(msg);
						}
					}
				}

				throw new Exception("从备用接口获取失败，没有值。");
			}

			throw new Exception($"未找到工位【{wks}】，且配置文件中未提供备用接口。");
		}

		/// <summary>
		/// The outer code is always 200 and the outer success is always true. The real result is
		/// data.success, which is true only for a non-empty virtualId, and data.result is null on
		/// failure.
		/// </summary>
		static void RespondVirtualID(ApiResponse response, string virtualId, string equipmentCode, string barcode, string msg)
		{
			bool success = virtualId.NotEmpty();
			
			var result = virtualId.IsEmpty() ? null : new
			{
				equipmentCode,
				virtualId,
				barcode
			};

			var responseObject = new
			{
				code = 200,
				data = new
				{
					success,
					result,
					msg,
					code = (string)null,
				},
				success = true,
				msg = (string)null,
				error = (string)null,
				stamp = DateTime.Now.Stamp(),
			};

			response.Text(Json.From(responseObject, false), "application/json");
		}
	}

	/// <summary>
	/// 虚拟ID。
	/// </summary>
	[Serializable]
	public sealed class VirtualID
	{
		/// <summary>
		/// 备用地址。
		/// </summary>
		public string BackupUrl { get; set; }

		/// <summary>
		/// 工作站列表。
		/// </summary>
		public Workstation[] Workstations { get; set; }
	}

	/// <summary>
	/// 工作站。
	/// </summary>
	[Serializable]
	public class Workstation
	{
		/// <summary>
		///  工作站编号。
		/// </summary>
		public string WksId { get; set; }

		/// <summary>
		///  协议。
		/// </summary>
		public string Protocol { get; set; }

		/// <summary>
		///  设备地址。
		/// </summary>
		public string IP { get; set; }

		/// <summary>
		///  设备端口。
		/// </summary>
		public int Port { get; set; }

		/// <summary>
		///  PLC 品牌。
		/// </summary>
		public string PlcName { get; set; }

		/// <summary>
		///  PLC 地址。
		/// </summary>
		public string Address { get; set; }

		/// <summary>
		///  PLC 值类型。
		/// </summary>
		public string Type { get; set; }

		/// <summary>
		///  PLC 值长度。
		/// </summary>
		public int Length { get; set; }
	}
}
