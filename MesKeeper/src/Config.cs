/*
 * Holds process-wide settings: the app title, the web and WebSocket ports, and the ListenAll flag.
 * The static constructor overrides the defaults from Config.json in the application folder the
 * first time any member is used, and GetIcon reads the embedded icon resource.
 */
using Apewer;

using PlcComm;

using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Contexts;

namespace MesKeeper
{
	static class Config
	{

		public const string AppTitle = "MesKeeper";

		public static int WebPort { get; set; } = 53294;

		public static int WebSocketPort { get; set; } = 53295;

		/// <summary>
		/// 监听全部连接，无视白名单。
		/// </summary>
		public static bool ListenAll { get; set; }

		static Config()
		{
			var configData = StorageUtility.ReadFile(StorageUtility.CombinePath(RuntimeUtility.ApplicationPath, "Config.json"), true).Text();
			if (configData.NotEmpty())
			{
				var json = Json.From(configData);
				ListenAll = json["listenAll"].Boolean();
				var webPort = json["webPort"].Int32();
				// Only 1 to 65534 is accepted, so 0, negatives, 65535 or a missing key keep the
				// default 53294.
				if (webPort > 0 && webPort < 65535) WebPort = webPort;
				var webSocketPort = json["webSocketPort"].Int32();
				if (webSocketPort > 0 && webSocketPort < 65535) WebSocketPort = webSocketPort;
			}
		}

		public static Stream GetIcon()
		{
			var assembly = Assembly.GetExecutingAssembly();
			return assembly.GetManifestResourceStream(@"MesKeeper.Icon.ico");
		}

	}

}
