/*
 * Tests that drive the communication services against the loopback peers. They cover Modbus TCP
 * typed and bit access in every byte order, forced function codes and address offsets, exception
 * replies and reconnects, the second Modbus service's address forms, S7 block access and request
 * splitting, raw TCP echo, and the factory's choice of service. Each test starts its peer first
 * and connects a factory-built service through Connected. It then checks both the returned results
 * and the peer's arrays.
 */
using WellaVia.Cores;
using WellaVia.ModbusComs;
using WellaVia.S7Coms;
using WellaVia.TcpComs;
using WellaVia.Utilities.ComTypes;
using Xunit;

namespace WellaVia.Tests;

public class WellaViaTests
{
    /// <summary>
    /// Loopback with 1000 ms connect and read timeouts, so a missing reply fails the test within a
    /// second rather than hanging it.
    /// </summary>
    private static ConnectionOptions Options(int port, EndianType endian = EndianType.ABCD) =>
        new() { Ip = "127.0.0.1", Port = port, EndianType = endian, ConnectTimeout = 1000, ReadTimeout = 1000 };

    private static ICommService Connected(ProtocolType protocol, ConnectionOptions options)
    {
        // Connected fails the test with the connect message, so every later step starts from a
        // live connection.
        var service = CommServiceFactory.CreateService(protocol).Content;
        var connect = service.Connect(options);
        Assert.True(connect.IsSuccess, connect.Message);
        return service;
    }

    [Fact]
    public void ModbusTcp_ReadsAndWritesTypedValuesAndBits_InEveryByteOrder()
    {
        using var plc = new ModbusPeer();
        // 0x11223344 as two registers per byte order: BADC swaps bytes within each word, CDAB
        // swaps the words, and both DCBA orders swap both.
        var expected = new Dictionary<EndianType, ushort[]>
        {
            [EndianType.ABCD] = new ushort[] { 0x1122, 0x3344 },
            [EndianType.BADC] = new ushort[] { 0x2211, 0x4433 },
            [EndianType.CDAB] = new ushort[] { 0x3344, 0x1122 },
            [EndianType.DcbaLittleEndian] = new ushort[] { 0x4433, 0x2211 },
            [EndianType.ABCD_DCBA] = new ushort[] { 0x4433, 0x2211 },
        };
        var sent = new List<byte[]>();
        // Every frame the client sends through SocketExtensions is recorded; the event is static
        // and process-wide, hence the removal in finally.
        Action<System.Net.Sockets.Socket, byte[]> onSent = (_, bytes) => { lock (sent) sent.Add(bytes); };
        SocketExtensions.Sent += onSent;
        try
        {
            foreach (var endian in Enum.GetValues<EndianType>())
            {
                var options = Options(plc.Port, endian);
                // StringReverse is on for CDAB only, so the string check runs with both settings.
                options.StringReverse = endian == EndianType.CDAB;
                using var modbus = Connected(ProtocolType.ModbusTcp, options);

                Assert.True(modbus.Write("10", 0x11223344).IsSuccess);
                Assert.Equal(expected[endian], plc.Holding[10..12]);
                Assert.Equal(0x11223344, modbus.ReadInt32("10").Content);
                Assert.True(modbus.Write("12", 3.5f).IsSuccess);
                Assert.Equal(3.5f, modbus.ReadFloat("12").Content);
                Assert.True(modbus.Write("14", -2.25).IsSuccess);
                Assert.Equal(-2.25, modbus.ReadDouble("14").Content);
                // 16-bit values keep the register's big-endian order whatever the byte order.
                Assert.True(modbus.Write("18", (short)0x0102).IsSuccess);
                Assert.Equal(0x0102, plc.Holding[18]);
                Assert.Equal(0x0102, modbus.ReadInt16("18").Content);
                Assert.True(modbus.Write("19", (ushort)65535).IsSuccess);
                // 65535 written as ushort is 0xFFFF, which reads back as Int16 -1.
                Assert.Equal(-1, modbus.ReadInt16("19").Content);
                // Two characters per register; StringReverse swaps them within each register.
                Assert.True(modbus.Write("20", "ABC").IsSuccess);
                // ABC packs as 0x4142 then 0x4300, with the odd length padded by a zero byte;
                // reversed it becomes 0x4241, 0x0043.
                Assert.Equal(options.StringReverse ? new ushort[] { 0x4241, 0x0043 } : new ushort[] { 0x4142, 0x4300 }, plc.Holding[20..22]);
                Assert.Equal("ABC", modbus.ReadString("20", 3).Content);
                // A plain address read or written as bool is a coil.
                Assert.True(modbus.Write("5", true).IsSuccess);
                Assert.True(plc.Coils[5]);
                Assert.True(modbus.ReadBool("5").Content);
                Assert.True(modbus.Write("5", false).IsSuccess);
                Assert.False(plc.Coils[5]);
                // "reg.bit" changes one bit of a register and keeps the others.
                plc.Holding[30] = 0x00F0;
                Assert.True(modbus.Write("30.2", (short)1).IsSuccess);
                // Setting bit 2 of 0x00F0 gives 0x00F4; clearing bit 4 then gives 0x00E4, which
                // still has bit 5 set.
                Assert.Equal(0x00F4, plc.Holding[30]);
                Assert.True(modbus.Write("30.4", false).IsSuccess);
                Assert.Equal(0x00E4, plc.Holding[30]);
                Assert.Equal(1, modbus.ReadInt16("30.2").Content);
                Assert.True(modbus.ReadBool("30.5").Content);
                Assert.False(modbus.ReadBool("30.4").Content);
            }
        }
        finally
        {
            SocketExtensions.Sent -= onSent;
        }
        // A 12-byte frame with 0x03 at index 7 is a holding register read: 7 header bytes, the
        // function code, two address bytes and two count bytes.
        Assert.Contains(sent, frame => frame.Length == 12 && frame[7] == 0x03);
    }

    [Fact]
    public void ModbusTcp_DataAreasForcedFunctionCodesAndOffset()
    {
        using var plc = new ModbusPeer();
        var options = Options(plc.Port);
        using var modbus = Connected(ProtocolType.ModbusTcp, options);
        plc.Coils[1] = true; plc.Inputs[2] = true; plc.Holding[3] = 33; plc.InputRegisters[3] = 44;
        Assert.Equal(true, modbus.Read("1", DataType.Output).Content);
        Assert.Equal(true, modbus.Read("2", DataType.Input).Content);
        Assert.Equal((short)33, modbus.Read("3", DataType.Holding).Content);
        Assert.Equal((short)44, modbus.Read("3", DataType.InputRegister).Content);
        // The result matches coils 1 to 3, one byte per bit, with only coil 1 set.
        Assert.Equal(new byte[] { 1, 0, 0 }, modbus.Read("x=1;1", 3).Content);

        // Forced write codes send what they name: 05/0F coils, 06 one register at a time, 10 many.
        options.ModbusWriteFunc = 0x05;
        Assert.True(modbus.Write("60", new byte[] { 1 }).IsSuccess);
        options.ModbusWriteFunc = 0x0F;
        Assert.True(modbus.Write("61", new byte[] { 1, 0, 1 }).IsSuccess);
        // Code 05 sets coil 60, and code 0F sets coils 61 to 63 from 1, 0, 1.
        Assert.Equal(new[] { true, true, false, true }, plc.Coils[60..64]);
        options.ModbusWriteFunc = 0x06;
        plc.Functions.Clear();
        Assert.True(modbus.Write("50", 0x00070008).IsSuccess);
        // Two 06 requests carry the int's words 7 and 8, one register each.
        Assert.Equal(new byte[] { 6, 6 }, plc.Functions);
        options.ModbusWriteFunc = 0x10;
        Assert.True(modbus.Write("52", (short)9).IsSuccess);
        Assert.Equal(new ushort[] { 7, 8, 9 }, plc.Holding[50..53]);
        // Write code 10 with read code 04: a bit is set in the holding register as read back from it.
        options.ModbusReadFunc = 0x04;
        plc.Holding[31] = 0x00F0;
        Assert.True(modbus.Write("31.2", true).IsSuccess);
        // Register 31 holds 0x00F0 in the holding area while input register 31 is 0, so 0x00F4
        // shows the bit was merged into the holding value.
        Assert.Equal(0x00F4, plc.Holding[31]);
        // The write leaves the configured read code unchanged.
        Assert.Equal(0x04, options.ModbusReadFunc);
        options.ModbusReadFunc = 0;
        options.ModbusWriteFunc = 0x07;
        // With write code 07 the write fails and register 54 keeps 0.
        Assert.False(modbus.Write("54", (short)1).IsSuccess);
        Assert.Equal(0, plc.Holding[54]);
        options.ModbusWriteFunc = 0;

        // FirstAddress is subtracted from plain addresses.
        options.FirstAddress = 1;
        // Reconnecting with FirstAddress 1 maps address 1 to register 0.
        Assert.True(modbus.Connect(options).IsSuccess);
        Assert.True(modbus.Write("1", (short)5).IsSuccess);
        Assert.Equal(5, plc.Holding[0]);

        // Register count for byte reads rounds up: 3 bytes take 2 registers.
        plc.Holding[70] = 0x0102; plc.Holding[71] = 0x0304;
        var device = new ModbusTcp();
        Assert.True(device.Connect(Options(plc.Port)).IsSuccess);
        var done = new TaskCompletionSource<List<byte>>();
        // The callback runs off the test thread; the TaskCompletionSource carries its data back
        // and Wait bounds the test at 2 seconds.
        device.ReadRegistersAsync<byte>(1, 3, 70, 3, r => done.SetResult(r.Datas));
        Assert.True(done.Task.Wait(2000));
        // Registers 0x0102 and 0x0304 give bytes 1, 2, 3, 4, of which the first 3 are returned.
        Assert.Equal(new byte[] { 1, 2, 3 }, done.Task.Result);
        device.Disconnect();
    }

    [Fact]
    public void ModbusTcp_ExceptionRepliesAndRefusedConnection()
    {
        using var plc = new ModbusPeer();
        using var modbus = Connected(ProtocolType.ModbusTcp, Options(plc.Port));
        var outOfRange = modbus.ReadInt16("20000");
        Assert.False(outOfRange.IsSuccess);
        // Address 20000 lies past the peer's 0x4000 holding registers, so exception 02 comes back
        // and its message is asserted.
        Assert.Equal("非法数据地址", outOfRange.Message);
        // The peer answers 9999 with code 0x0C, which the client reports as an unknown code
        // carrying 12.
        Assert.Equal("未知异常码:12", modbus.ReadInt16("9999").Message);
        Assert.False(modbus.Write("20000", 1).IsSuccess);
        // A non-numeric address fails as well.
        Assert.False(modbus.ReadInt16("abc").IsSuccess);
        // The async read hands the exception reply to its callback.
        var device = new ModbusTcp();
        Assert.True(device.Connect(Options(plc.Port)).IsSuccess);
        var done = new TaskCompletionSource<WellaVia.Utilities.Results.PrirelinResult<short>>();
        device.ReadRegistersAsync<short>(1, 3, 20000, 1, r => done.SetResult(r));
        Assert.True(done.Task.Wait(2000));
        Assert.False(done.Task.Result.IsSuccess);
        Assert.Equal("非法数据地址", done.Task.Result.Message);
        device.Disconnect();

        var refused = CommServiceFactory.CreateService(ProtocolType.ModbusTcp).Content;
        // Connecting to a closed port fails and leaves IsConnected false.
        Assert.False(refused.Connect(Options(Peer.ClosedPort())).IsSuccess);
        Assert.False(refused.IsConnected);
        // A host name with no timeouts set also gives a failed connect here.
        Assert.False(refused.Connect(new ConnectionOptions { Ip = "localhost", Port = plc.Port }).IsSuccess);
    }

    [Fact]
    public void ModbusTcp_ConnectToAnotherDeviceWhileConnected_UsesTheNewDevice()
    {
        using var first = new ModbusPeer();
        using var second = new ModbusPeer();
        first.Holding[1] = 11; second.Holding[1] = 22;
        using var modbus = Connected(ProtocolType.ModbusTcp, Options(first.Port));
        Assert.Equal(11, modbus.ReadInt16("1").Content);
        // Connect while connected switches to the new peer, so the same address now reads 22.
        Assert.True(modbus.Connect(Options(second.Port)).IsSuccess);
        Assert.Equal(22, modbus.ReadInt16("1").Content);

        var device = new ModbusTcp();
        Assert.True(device.Connect(Options(first.Port)).IsSuccess);
        Assert.True(device.Connect(Options(second.Port)).IsSuccess);
        // Bytes 0, 5 land big-endian as 5 in the second peer only.
        Assert.True(device.Write("2", new byte[] { 0, 5 }, 0).IsSuccess);
        Assert.Equal(5, second.Holding[2]);
        Assert.Equal(0, first.Holding[2]);
        device.Disconnect();
    }

    [Fact]
    public void HuiChuanModbus_AddressFormsAndWordOrder()
    {
        using var plc = new ModbusPeer();
        using var huichuan = Connected(ProtocolType.HuiChuanModbusTcp, Options(plc.Port));
        Assert.True(huichuan.Write("D100", (short)7).IsSuccess);
        Assert.Equal(7, plc.Holding[100]);
        Assert.True(huichuan.Write("R2", (short)8).IsSuccess);
        // Each address prefix has its own base: R2 becomes 0x3002 and SD1 becomes 0x2401.
        Assert.Equal(8, plc.Holding[0x3002]);
        Assert.True(huichuan.Write("SD1", (short)9).IsSuccess);
        Assert.Equal(9, plc.Holding[0x2401]);
        Assert.True(huichuan.Write("M10", true).IsSuccess);
        Assert.True(plc.Coils[10]);
        Assert.True(huichuan.Write("Y17", true).IsSuccess);
        // Y17 lands at 0xFC00 + 15 and X12 at 0xF800 + 10, consistent with octal numbering and
        // with X8 being rejected.
        Assert.True(plc.Coils[0xFC0F]);
        plc.Inputs[0xF80A] = true;
        Assert.True(huichuan.ReadBool("X12").Content);
        Assert.False(huichuan.ReadBool("X8").IsSuccess);
        // 32-bit values are low word first even when ABCD is configured.
        Assert.True(huichuan.Write("D200", 0x11223344).IsSuccess);
        // The low word 0x3344 comes first even though Options asked for ABCD.
        Assert.Equal(new ushort[] { 0x3344, 0x1122 }, plc.Holding[200..202]);
        Assert.Equal(0x11223344, huichuan.ReadInt32("D200").Content);
    }

    [Fact]
    public void S7_ConnectsAndReadsWritesDbBytesAndTypedValues()
    {
        using var plc = new S7Peer();
        var options = Options(plc.Port);
        // With PlcName S7300, the last byte of the connect request reaches the peer as 2.
        options.PlcName = nameof(SiemensPlcType.S7300);
        using var s7 = Connected(ProtocolType.S7, options);
        Assert.Equal(2, plc.DestinationTsap);

        Assert.True(s7.Write("DB1.DBB0", new byte[] { 1, 2, 3 }).IsSuccess);
        Assert.Equal(new byte[] { 1, 2, 3 }, plc.Dbs[1][..3]);
        Assert.Equal(new byte[] { 1, 2, 3 }, s7.Read("DB1.DBB0", 3).Content);
        Assert.True(s7.Write("DB1.DBW4", (short)-2).IsSuccess);
        Assert.Equal(-2, s7.ReadInt16("DB1.DBW4").Content);
        Assert.True(s7.Write("DB1.DBD6", 0x11223344).IsSuccess);
        // A double word is stored big-endian in the block.
        Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, plc.Dbs[1][6..10]);
        Assert.Equal(0x11223344, s7.ReadInt32("DB1.DBD6").Content);
        Assert.True(s7.Write("DB1.DBD10", 1.5f).IsSuccess);
        Assert.Equal(1.5f, s7.ReadFloat("DB1.DBD10").Content);
        Assert.True(s7.Write("DB1.DBX14.3", true).IsSuccess);
        // Bit 3 of byte 14 is 0x08.
        Assert.Equal(0x08, plc.Dbs[1][14]);
        Assert.True(s7.ReadBool("DB1.DBX14.3").Content);
        Assert.False(s7.ReadBool("DB1.DBX14.2").Content);
        Assert.True(s7.Write("DB1.DBB20", "CODE-1").IsSuccess);
        Assert.Equal("CODE-1", s7.ReadString("DB1.DBB20", 6).Content);
        // A read longer than the negotiated PDU is split into several requests.
        for (int i = 0; i < 500; i++) plc.Dbs[1][100 + i] = (byte)i;
        int before = plc.Requests;
        Assert.Equal(plc.Dbs[1][100..600], s7.Read("DB1.DBB100", 500).Content);
        // With the peer's 240-byte PDU, 500 bytes take exactly 3 requests; before is read after
        // connect and setup, so they aren't counted.
        Assert.Equal(3, plc.Requests - before);

        // No or an unknown PlcName keeps the given rack and slot.
        using var s7Any = CommServiceFactory.CreateService(ProtocolType.S7).Content;
        Assert.True(s7Any.Connect(new ConnectionOptions { Ip = "127.0.0.1", Port = plc.Port, Rack = 0, Slot = 1 }).IsSuccess);
        // Without PlcName, Rack 0 and Slot 1 reach the peer as 1.
        Assert.Equal(1, plc.DestinationTsap);
    }

    [Fact]
    public void S7_MissingBlockBadAddressAndRefusedConnection()
    {
        using var plc = new S7Peer();
        using var s7 = Connected(ProtocolType.S7, Options(plc.Port));
        // DB9 doesn't exist in the peer, whose 0x0A return code makes both the read and the write
        // fail.
        Assert.False(s7.Read("DB9.DBB0", 2).IsSuccess);
        Assert.False(s7.Write("DB9.DBB0", new byte[] { 1 }).IsSuccess);
        // An address with no block number fails.
        Assert.False(s7.Read("DBX", 2).IsSuccess);

        var refused = CommServiceFactory.CreateService(ProtocolType.S7).Content;
        Assert.False(refused.Connect(Options(Peer.ClosedPort())).IsSuccess);
        Assert.False(refused.IsConnected);
    }

    [Fact]
    public async Task Tcp_SendsAndReceives()
    {
        using var peer = new EchoPeer();
        using var tcp = Connected(ProtocolType.Tcp, Options(peer.Port));
        Assert.True((await tcp.SendMsgAsync("条码 ABC")).IsSuccess);
        // The text, non-ASCII characters included, comes back unchanged through the echo.
        Assert.Equal("条码 ABC", (await tcp.ReceiveMsgAsync()).Content);

        var client = new TcpClient();
        // Before Connect, send and receive return failed results instead of throwing.
        Assert.False(client.SendMsgc(new byte[] { 1 }).IsSuccess);
        Assert.False(client.ReceiveMsg().IsSuccess);
        Assert.True(client.Connect(Options(peer.Port)).IsSuccess);
        Assert.True(client.SendMsgc(new byte[] { 1, 2, 3 }).IsSuccess);
        Assert.Equal(new byte[] { 1, 2, 3 }, client.ReceiveMsg().Datas);
        // Nothing more comes: the receive times out as a failed result.
        Assert.False(client.ReceiveMsg(200).IsSuccess);
        client.Disconnect();
        Assert.False(CommServiceFactory.CreateService(ProtocolType.Tcp).Content.Connect(Options(Peer.ClosedPort())).IsSuccess);
    }

    [Fact]
    public void CommServiceFactory_PicksTheServicePerProtocol_AndPintHostReachesLoopback()
    {
        Assert.IsType<ModbusTcpCommService>(CommServiceFactory.CreateService(ProtocolType.ModbusTcp).Content);
        Assert.IsType<ModbusTcpHuiChuanCommService>(CommServiceFactory.CreateService(ProtocolType.HuiChuanModbusTcp).Content);
        Assert.IsType<S7CommService>(CommServiceFactory.CreateService(ProtocolType.S7).Content);
        Assert.IsType<TcpCommService>(CommServiceFactory.CreateService(ProtocolType.Tcp).Content);
        // String names reach the same services as the enum values.
        Assert.IsType<S7CommService>(CommServiceFactory.CreateService("西门子S7").Content);
        Assert.IsType<ModbusTcpHuiChuanCommService>(CommServiceFactory.CreateService("HuiChuanModbusTcp").Content);
        // A null protocol and an unknown name give a failed result instead of a service.
        Assert.False(CommServiceFactory.CreateService((ProtocolType?)null).IsSuccess);
        Assert.False(CommServiceFactory.CreateService("Profinet").IsSuccess);

        using var peer = new EchoPeer();
        Assert.True(NetHelper.PintHost("127.0.0.1", peer.Port, false));
        Assert.True(NetHelper.PintHost("127.0.0.1", peer.Port, true));
        // With the last argument true, a closed port gives false.
        Assert.False(NetHelper.PintHost("127.0.0.1", Peer.ClosedPort(), true));
    }
}
