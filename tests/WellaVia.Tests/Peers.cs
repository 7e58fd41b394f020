/*
 * Loopback test peers that stand in for devices. A base class listens on an ephemeral port and
 * serves each accepted connection on its own background thread. On top of it sit a Modbus TCP
 * server over in-memory coil and register arrays, an S7 server over byte arrays per data block,
 * and a raw echo server. Tests read Port, point a client at it, then preset or inspect the public
 * arrays and counters. That state is shared by all of a peer's connections, and Dispose stops the
 * listener, which ends the accept loop.
 */
using System.Net;
using System.Net.Sockets;

namespace WellaVia.Tests;

/// <summary>A loopback peer: accepts connections on 127.0.0.1 and an ephemeral port, one handler per connection.</summary>
public abstract class Peer : IDisposable
{
    /// <summary>
    /// Port 0 lets the operating system choose a free port, which Port reads back after Start.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);

    protected Peer()
    {
        _listener.Start();
        // The accept loop runs in the background so the constructor returns at once; when Stop
        // makes AcceptSocketAsync throw, the loop returns.
        Task.Run(async () =>
        {
            while (true)
            {
                Socket socket;
                try { socket = await _listener.AcceptSocketAsync(); } catch { return; }
                // One background thread per connection keeps a blocking Serve from holding up
                // later accepts or the process exit. Any exception, including the
                // EndOfStreamException a client disconnect causes, ends only that connection, and
                // using closes the socket.
                new Thread(() => { using (socket) { try { Serve(socket); } catch (Exception) { } } }) { IsBackground = true }.Start();
            }
        });
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    protected abstract void Serve(Socket socket);

    protected static byte[] ReadExactly(Socket socket, int count)
    {
        var buffer = new byte[count];
        for (int total = 0; total < count;)
        {
            // Receive may return fewer bytes than asked, so the loop reads on into the rest of the
            // buffer; 0 means the client closed, which ends Serve through the exception.
            int n = socket.Receive(buffer, total, count - total, SocketFlags.None);
            if (n == 0) throw new EndOfStreamException();
            total += n;
        }
        return buffer;
    }

    public void Dispose() => _listener.Stop();

    /// <summary>A port nothing listens on.</summary>
    public static int ClosedPort()
    {
        // The port is bound and released at once, so nothing is listening on it when the caller
        // uses it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>Modbus TCP server: coils, discrete inputs, holding and input registers; exception 02 out of range.</summary>
public sealed class ModbusPeer : Peer
{
    /// <summary>
    /// The bit arrays span the whole 16-bit address space, while holding registers stop at 0x4000
    /// and input registers at 100, which is what makes high register addresses fail.
    /// </summary>
    public readonly bool[] Coils = new bool[0x10000], Inputs = new bool[0x10000];
    public readonly ushort[] Holding = new ushort[0x4000], InputRegisters = new ushort[100];
    /// <summary>
    /// Function codes are kept in arrival order and locked because connection threads may add to
    /// the list concurrently.
    /// </summary>
    public readonly List<byte> Functions = new();

    protected override void Serve(Socket socket)
    {
        while (true)
        {
            // The 6-byte MBAP header ends with the big-endian length of what follows: unit id,
            // function code and the rest of the PDU.
            var head = ReadExactly(socket, 6);
            var body = ReadExactly(socket, head[4] << 8 | head[5]);
            byte fc = body[1];
            // a is the start address and n the quantity, or for codes 5 and 6 the value written.
            int a = body[2] << 8 | body[3], n = body[4] << 8 | body[5];
            lock (Functions) Functions.Add(fc);
            var pdu = new List<byte> { fc };
            bool[] bits = fc == 1 ? Coils : fc == 2 ? Inputs : null;
            ushort[] regs = fc == 4 ? InputRegisters : Holding;
            int count = fc is 5 or 6 ? 1 : n;
            // The ternary binds last, so bit areas and coil writes are checked against 0x10000 and
            // the rest against their register array. A holding read at 9999 always gets code 0x0C
            // and other range errors get 0x02; a holding read at 20000 exceeds 0x4000 and yields
            // 0x83, 0x02.
            if (fc is 5 or 15 || bits != null ? a + count > 0x10000 : a + count > regs.Length || (fc == 3 && a == 9999))
                pdu = new List<byte> { (byte)(fc | 0x80), (byte)(a == 9999 ? 0x0C : 0x02) };
            else if (bits != null)
            {
                var packed = new byte[(n + 7) / 8];
                // Bits pack least significant first: reading 3 coils where only the first is set
                // gives the single byte 0x01.
                for (int i = 0; i < n; i++) packed[i / 8] |= (byte)(bits[a + i] ? 1 << (i % 8) : 0);
                pdu.Add((byte)packed.Length); pdu.AddRange(packed);
            }
            else if (fc is 3 or 4)
            {
                pdu.Add((byte)(n * 2));
                // Each register goes out high byte first, followed by the next register.
                for (int i = 0; i < n; i++) { pdu.Add((byte)(regs[a + i] >> 8)); pdu.Add((byte)regs[a + i]); }
            }
            else
            {
                // A single coil turns on only when the high value byte is 0xFF. For codes 15 and
                // 16, body[6] is the byte count, so values start at body[7].
                if (fc == 5) Coils[a] = body[4] == 0xFF;
                else if (fc == 6) Holding[a] = (ushort)n;
                else if (fc == 15) for (int i = 0; i < n; i++) Coils[a + i] = (body[7 + i / 8] >> (i % 8) & 1) == 1;
                else if (fc == 16) for (int i = 0; i < n; i++) Holding[a + i] = (ushort)(body[7 + 2 * i] << 8 | body[8 + 2 * i]);
                else pdu = new List<byte> { (byte)(fc | 0x80), 0x01 };
                // A write reply echoes address and quantity; an exception reply already has two
                // bytes and is left as it is.
                if (pdu.Count == 1) pdu.AddRange(body.Skip(2).Take(4));
            }
            // The reply keeps the transaction id, sets protocol id 0, and gives a length counting
            // the unit id plus the PDU.
            var reply = new List<byte> { head[0], head[1], 0, 0, (byte)((pdu.Count + 1) >> 8), (byte)(pdu.Count + 1), body[0] };
            reply.AddRange(pdu);
            socket.Send(reply.ToArray());
        }
    }
}

/// <summary>S7 server: COTP connect, setup communication, read/write var on data blocks (other DBs: 0x0A).</summary>
public sealed class S7Peer : Peer
{
    /// <summary>
    /// Only DB 1 exists, 1024 bytes long; any other block number gets return code 0x0A.
    /// </summary>
    public readonly Dictionary<int, byte[]> Dbs = new() { [1] = new byte[1024] };
    public byte DestinationTsap;
    /// <summary>
    /// Counts every frame after the connect request, setup included, incremented atomically because
    /// connection threads share it.
    /// </summary>
    public int Requests;

    protected override void Serve(Socket socket)
    {
        while (true)
        {
            // The TPKT header's last two bytes give the big-endian length of the whole frame
            // including the header, hence the minus 4.
            var head = ReadExactly(socket, 4);
            var body = ReadExactly(socket, (head[2] << 8 | head[3]) - 4);
            // 0xE0 marks a COTP connection request; its last byte is kept for the tests and an
            // 11-byte connection confirm goes back.
            if (body[1] == 0xE0)
            {
                DestinationTsap = body[^1];
                socket.Send(new byte[] { 3, 0, 0, 11, 6, 0xD0, 0, 1, 0, 1, 0 });
                continue;
            }
            Interlocked.Increment(ref Requests);
            // Skipping the 3-byte COTP data header leaves the S7 header, whose bytes 6 and 7 give
            // the parameter length; parameters start at 10 and data follows them.
            var s7 = body.Skip(3).ToArray();
            int parLen = s7[6] << 8 | s7[7];
            var param = s7.Skip(10).Take(parLen).ToArray();
            var data = s7.Skip(10 + parLen).ToArray();
            byte[] replyParam, replyData;
            // Setup communication is answered with a PDU size of 240, which is what forces long
            // reads into several requests.
            if (param[0] == 0xF0) { replyParam = new byte[] { 0xF0, 0, 0, 1, 0, 1, 0, 240 }; replyData = Array.Empty<byte>(); }
            else
            {
                bool bit = param[5] == 1;
                // From the first item: transport size 1 means bit access, then count, DB number
                // and a 24-bit address in bits, so address / 8 is the byte and address % 8 the
                // bit.
                int count = param[6] << 8 | param[7], dbNo = param[8] << 8 | param[9], address = param[11] << 16 | param[12] << 8 | param[13];
                replyParam = new byte[] { param[0], 1 };
                // An unknown DB gets item return code 0x0A instead of 0xFF, and a read returns bit
                // or byte data after a 4-byte item header.
                if (!Dbs.TryGetValue(dbNo, out var db)) replyData = new byte[] { 0x0A, 0, 0, 0 };
                else if (param[0] == 0x04)
                    replyData = bit ? new byte[] { 0xFF, 3, 0, 1, (byte)(db[address / 8] >> (address % 8) & 1) }
                        : new byte[] { 0xFF, 4, (byte)(count * 8 >> 8), (byte)(count * 8) }.Concat(db.Skip(address / 8).Take(count)).ToArray();
                else
                {
                    // Write data has a 4-byte item header, so the value starts at data[4]; a bit
                    // write sets or clears one bit and keeps the rest of the byte.
                    if (bit) db[address / 8] = (byte)(data[4] == 1 ? db[address / 8] | 1 << (address % 8) : db[address / 8] & ~(1 << (address % 8)));
                    else Array.Copy(data, 4, db, address / 8, count);
                    replyData = new byte[] { 0xFF };
                }
            }
            // An ack-data header echoing the PDU reference from s7[4] and s7[5]; the total length
            // is patched in after parameters and data are added.
            var reply = new List<byte> { 3, 0, 0, 0, 2, 0xF0, 0x80, 0x32, 3, 0, 0, s7[4], s7[5], 0, (byte)replyParam.Length, (byte)(replyData.Length >> 8), (byte)replyData.Length, 0, 0 };
            reply.AddRange(replyParam); reply.AddRange(replyData);
            reply[2] = (byte)(reply.Count >> 8); reply[3] = (byte)reply.Count;
            socket.Send(reply.ToArray());
        }
    }
}

/// <summary>Raw TCP peer that sends back what it receives.</summary>
public sealed class EchoPeer : Peer
{
    protected override void Serve(Socket socket)
    {
        // Sends back each chunk as it arrives until the client closes and Receive returns 0.
        var buffer = new byte[1024];
        int n;
        while ((n = socket.Receive(buffer)) > 0) socket.Send(buffer, n, SocketFlags.None);
    }
}
