/*
 * Runs the program as a separate process against two in-process peers: a Modbus TCP PLC and an
 * HTTP MES. The tests then check the PLC read/write endpoints, the sorting job that asks MES for a
 * bin and writes it to the PLC, and the virtual-ID lookup. PlcStation is an xUnit class fixture,
 * so every test in PlcJobsTests shares one program, one PLC register space and one MES call log.
 * Tests therefore use distinct addresses and barcodes rather than resetting state. The MES handler
 * is set before the program starts, so no request can reach the default handler.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MesKeeper.Tests
{
	/// <summary>
	/// The program in a folder of its own, started as the README starts it, with EapSorting.json and
	/// EapEmulator.json on a Modbus PLC peer and a MES peer.
	/// </summary>
	public sealed class PlcStation : IDisposable
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "meskeeper-plc-" + Guid.NewGuid().ToString("n"));
		public readonly int Port = Station.FreePort();
		internal readonly ModbusPeer Plc = new ModbusPeer();
		internal readonly HttpPeer Mes = new HttpPeer();
		public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
		readonly Process _program;

		public PlcStation()
		{
			// Every MES request is queued in Calls as "path body" so tests can check the exact
			// request. The reply is chosen from the path and the barcode alone.
			Mes.Handler = (path, body) =>
			{
				Calls.Enqueue(path + " " + body);
				// Virtual-ID backup requests succeed with BK-42 unless the workstation is WKS88.
				// For WKS88 they answer success false with a message, which the virtual-ID test
				// expects to see passed through.
				if (path.StartsWith("/api/virtualid")) return path.Contains("wks=WKS88") ? "{\"data\":{\"success\":false,\"msg\":\"unknown wks\"}}" : "{\"data\":{\"success\":true,\"result\":{\"virtualId\":\"BK-42\"}}}";
				var barcode = (string)JObject.Parse(body)["Barcode"];
				// Barcode MSG gets a reply with only a top-level msg, and ERR gets data.err. Any
				// other barcode gets sep_pos "4|2", from which the program takes position 4.
				return barcode == "MSG" ? "{\"msg\":\"no such barcode\"}" : barcode == "ERR" ? "{\"data\":{\"err\":\"bin full\"}}" : "{\"data\":{\"sep_pos\":\"4|2\"}}";
			};
			Station.Copy(Folder, Port, Station.FreePort());
			WriteSorting(Folder, Mes.Url, Plc.Port);
			// WKS01 is mapped to PLC register 200 as a 16-byte string. Other workstations are only
			// reachable through BackupUrl, whose {barcode} and {wks} placeholders stay literal
			// here because of the doubled braces.
			File.WriteAllText(Path.Combine(Folder, "EapEmulator.json"), $@"{{""VirtualID"":{{""BackupUrl"":""{Mes.Url}api/virtualid?barcode={{barcode}}&wks={{wks}}"",
				""Workstations"":[{{""WksId"":""WKS01"",""Protocol"":""ModbusTcp"",""IP"":""127.0.0.1"",""Port"":{Plc.Port},""Address"":""200"",""Type"":""String"",""Length"":16}}]}}}}");

			_program = Station.Launch(Folder, "--port=" + Port, new StringBuilder());
			// The constructor does not return until the condition handed to Station.Wait, that
			// /plc/protocols answers, has been reached. Only then do tests run against the port.
			Station.Wait(() => Station.Answers(Port, "/plc/protocols"));
		}

		public static void WriteSorting(string folder, string mes, int plcPort)
		{
			// Sorting writes the bin position to PLC address 100, which is why the tests read
			// Registers[100]. The tray test calls this too, to point the in-process code at its
			// own peer.
			File.WriteAllText(Path.Combine(folder, "EapSorting.json"), $@"{{""GetGradingInfo"":""{mes}api/GetGradingInfo"",""Line"":""L01"",""PositionCount"":6,
				""PlcPosition"":{{""PlcProtocol"":""ModbusTcp"",""PlcIP"":""127.0.0.1"",""PlcPort"":{plcPort},""PlcName"":"""",""Address"":""100""}}}}");
		}

		/// <summary>The rows of data/eap-sorting.db under the folder: barcode, position, success, message.</summary>
		public static string[] SortingRows(string folder)
		{
			// The SQLite provider is chosen before the connection is opened, because
			// Microsoft.Data.Sqlite needs one in place to open anything.
			SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3());
			using (var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "data", "eap-sorting.db")))
			{
				connection.Open();
				var command = connection.CreateCommand();
				command.CommandText = "SELECT barcode, position, success, message, line FROM process_log ORDER BY rowid";
				var rows = new System.Collections.Generic.List<string>();
				using (var reader = command.ExecuteReader())
					while (reader.Read()) rows.Add(string.Join("|", Enumerable.Range(0, 5).Select(i => reader.IsDBNull(i) ? "" : reader.GetValue(i).ToString())));
				return rows.ToArray();
			}
		}

		public string Get(string path) => Station.Get(Port, path);

		public JObject Json(string path) => JObject.Parse(Get(path));

		/// <summary>
		/// Single fails the test unless the logs folder holds exactly one .log file.
		/// </summary>
		public string Log() => File.ReadAllText(Directory.GetFiles(Path.Combine(Folder, "logs"), "*.log").Single());

		public void Dispose()
		{
			Station.Stop(_program, Folder);
			Plc.Dispose();
			Mes.Dispose();
		}
	}

	public class PlcJobsTests : IClassFixture<PlcStation>
	{
		private readonly PlcStation _station;

		public PlcJobsTests(PlcStation station) { _station = station; }

		/// <summary>
		/// Builds a /plc/ endpoint URL aimed at the fixture's Modbus peer. The protocol is
		/// ModbusTcp, and one test swaps it by string replacement.
		/// </summary>
		string Plc(string function, string query) => $"/plc/{function}?protocol=ModbusTcp&ip=127.0.0.1&port={_station.Plc.Port}&{query}";

		[Fact]
		public void Plc_ListsProtocols_WritesAndChecksEachType_ReadsText_AnswersBadTypeOrAddress_LogsTxRx()
		{
			var protocols = (JArray)_station.Json("/plc/protocols")["data"];
			// The list order is checked as well as the names, and the first entry's code must be
			// 0.
			Assert.Equal(new[] { "ModbusTcp", "HuiChuanModbusTcp", "S7", "Tcp" }, protocols.Select(p => (string)p["name"]));
			Assert.Equal(0, (int)protocols[0]["code"]);

			// address, type, value; check=true answers the value read back.
			var cases = new[] { new[] { "10", "int16", "-123" }, new[] { "12", "int32", "123456789" }, new[] { "14", "float", "1.5" }, new[] { "16", "double", "-2.25" }, new[] { "30.3", "bool", "1" } };
			foreach (var c in cases)
			{
				var data = _station.Json(Plc("write", $"address={c[0]}&type={c[1]}&value={c[2]}&check=true"))["data"];
				// A bool written as 1 is read back as "True", so the expected text is mapped for
				// that one case.
				Assert.Equal(c[2] == "1" ? "True" : c[2], (string)data["value"]);
				Assert.Equal(c[2] == "1" ? "True" : c[2], (string)_station.Json(Plc("read", $"address={c[0]}&type={c[1]}"))["data"]["value"]);
			}
			// -123 as int16 is stored as two's complement: 65536 - 123 = 65413 = 0xFF85.
			Assert.Equal(0xFF85, _station.Plc.Registers[10]);
			// Address 30.3 means bit 3 of register 30, so the register holds 1 << 3 = 8.
			Assert.Equal(8, _station.Plc.Registers[30]);
			// A bool on a coil address (M10 on HuiChuan is coil 10) sets that coil alone.
			var coil = _station.Json(Plc("write", "address=M10&type=bool&value=1&check=true").Replace("=ModbusTcp", "=HuiChuanModbusTcp"));
			Assert.Equal(new[] { false, true, false }, _station.Plc.Coils.Skip(9).Take(3));
			Assert.Equal("True", (string)coil["data"]["value"]);
			// A bool is also written as true or false.
			Assert.Equal("True", (string)_station.Json(Plc("write", "address=31.2&type=bool&value=true&check=true"))["data"]["value"]);
			// Bit 2 of register 31 gives 4. Writing false then clears only that bit, back to 0.
			Assert.Equal(4, _station.Plc.Registers[31]);
			Assert.Equal("False", (string)_station.Json(Plc("write", "address=31.2&type=bool&value=false&check=true"))["data"]["value"]);
			Assert.Equal(0, _station.Plc.Registers[31]);

			Assert.Equal("HELLO", (string)_station.Json(Plc("write", "address=20&type=string&value=HELLO&check=true"))["data"]["text"]);
			// Length counts bytes, not registers. Four bytes of "HELLO" give "HELL", and the hex
			// is those same four bytes.
			var text = _station.Json(Plc("read", "address=20&type=text&length=4"))["data"];
			Assert.Equal("HELL", (string)text["text"]);
			Assert.Equal("48454c4c", (string)text["hex"]);
			Assert.Equal("HEL", (string)_station.Json(Plc("read", "address=20&type=text&length=3"))["data"]["text"]);

			Assert.Equal("数据类型【nope】无效。", (string)_station.Json(Plc("write", "address=10&type=nope&value=1"))["message"]);
			Assert.Equal("数据类型【nope】无效。", (string)_station.Json(Plc("read", "address=10&type=nope"))["message"]);
			Assert.Equal("值【abc】无效。", (string)_station.Json(Plc("write", "address=10&type=int16&value=abc"))["message"]);
			Assert.Equal("地址错误:ZZ9", (string)_station.Json(Plc("read", "address=ZZ9&type=int16"))["message"]);
			// 70000 is past the largest 16-bit Modbus address, 65535, so the write is refused
			// before anything is sent.
			Assert.Equal("地址错误:70000", (string)_station.Json(Plc("write", "address=70000&type=int32&value=1"))["message"]);

			var log = _station.Log();
			Assert.Contains("PlcComm | Socket TX | 00 ", log);
			// After the unit id 01 comes FC 3 at address 0x0014 (20) for 2 registers. That is the
			// 4-byte text read at address 20.
			Assert.Contains("01 03 00 14 00 02", log);
			Assert.Contains("PlcComm | Socket RX | ", log);
		}

		[Fact]
		public void EapSorting_AsksMesForBin_WritesPlcWithRetry_LogsRow_MesErrorIsTheError()
		{
			// The peer acknowledges the next register write without storing it. The asserts below
			// only pass if the program writes again.
			_station.Plc.DropWrites = 1;
			var data = _station.Json("/eapsorting/writepositiononly?barcode=A001")["data"];
			Assert.Equal("A001", (string)data["barcode"]);
			Assert.Equal(4, (int)data["position"]);
			Assert.Equal(4, _station.Plc.Registers[100]);
			// DropWrites back at 0 proves the dropped write was really used up.
			Assert.Equal(0, _station.Plc.DropWrites);
			// "/api/GetGradingInfo " is 20 characters, so Substring(20) is the JSON body. It is
			// re-serialized so that formatting differences do not matter.
			Assert.Contains(_station.Calls, c => c.StartsWith("/api/GetGradingInfo ") && JObject.Parse(c.Substring(20)).ToString(Newtonsoft.Json.Formatting.None) == "{\"Barcode\":\"A001\",\"Line\":\"L01\",\"Extra\":[]}");

			Assert.Equal("no such barcode", (string)_station.Json("/eapsorting/writepositiononly?barcode=MSG")["message"]);
			Assert.Equal("bin full", (string)_station.Json("/eapsorting/writepositiononly?barcode=ERR")["message"]);
			// A numeric barcode keeps its leading zeros in the log.
			Assert.Equal("00123", (string)_station.Json("/eapsorting/writepositiononly?barcode=00123")["data"]["barcode"]);
			// Rows are in insert order. Failed MES replies log position 0 and success 0, with the
			// MES message as the error.
			Assert.Equal(new[] { "A001|4|1||L01", "MSG|0|0|no such barcode|L01", "ERR|0|0|bin full|L01", "00123|4|1||L01" }, PlcStation.SortingRows(_station.Folder));
		}

		[Fact]
		public void TrayMenuWritePosition_WritesThePositionToThePlc_AndLogsTheCycle()
		{
			// Under Mono there is no tray: the menu item's action is called here, in this process.
			var folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
			using (var plc = new ModbusPeer())
			{
				// Writes EapSorting.json beside the test assembly, so the in-process Command reads
				// this peer's port.
				PlcStation.WriteSorting(folder, "http://127.0.0.1:1/", plc.Port);
				Eap.Sorting.Command.WritePosition(5);
				Assert.Equal(5, plc.Registers[100]);
			}
			// The tray write has no barcode, so the last logged row starts with an empty field.
			Assert.Equal("|5|1||L01", PlcStation.SortingRows(folder).Last());
		}

		[Fact]
		public void VirtualId_IsReadFromTheWorkstationPlc_OrFromTheBackupUrl()
		{
			// "VID-0001" fills registers 200 to 203, where WKS01's string is configured.
			_station.Plc.SetText(200, "VID-0001");
			var reply = _station.Json("/api/virtualidapi/getvirtualid/BC1/WKS01");
			Assert.True((bool)reply["Body"]["Success"]);
			Assert.Equal("{\"equipmentCode\":\"WKS01\",\"virtualId\":\"VID-0001\",\"barcode\":\"BC1\"}", reply["Body"]["Result"].ToString(Newtonsoft.Json.Formatting.None));

			// WKS99 has no workstation entry, so the answer comes from the MES backup URL.
			reply = _station.Json("/api/virtualidapi/getvirtualid/BC2/WKS99");
			Assert.Equal("BK-42", (string)reply["Body"]["Result"]["virtualId"]);
			Assert.Contains("/api/virtualid?barcode=BC2&wks=WKS99 ", _station.Calls);

			// The backup's failure for WKS88 comes back as Success false, with a null Result and
			// the MES msg as Message.
			reply = _station.Json("/api/virtualidapi/getvirtualid/BC3/WKS88");
			Assert.False((bool)reply["Body"]["Success"]);
			Assert.Equal(JTokenType.Null, reply["Body"]["Result"].Type);
			Assert.Equal("unknown wks", (string)reply["Body"]["Message"]);
		}
	}
}
