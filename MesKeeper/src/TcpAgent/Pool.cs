/*
 * Keeps TCP clients keyed by "address:port" and one shared FIFO queue of the packets they receive.
 * Add wires each new client's Received and Closed callbacks back into the pool. Incoming data
 * becomes a queued Packet, and a closed client drops out of the dictionary. Callers poll Receive
 * or clear the queue. The client map and the packet queue are locked separately, so receiving
 * never waits on client management.
 */
using Apewer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;

namespace MesKeeper.TcpAgent
{
    public sealed class Pool : IToJson
    {
        Dictionary<string, Client> _clients = new Dictionary<string, Client>();
        Queue<Packet> _packets = new Queue<Packet>();

        /// <summary>
        /// 获取当前的客户端列表。
        /// </summary>
        public Client[] List()
        {
            var list = new List<Client>();
            // Returns a copy taken under the lock, so callers can iterate it while clients are
            // added or removed.
            lock (_clients) foreach (var client in _clients.Values) { list.Add(client); }
            return list.ToArray();
        }

        /// <summary>
        /// 获取指定名字的客户端。如果未找到则返回 null。
        /// </summary>
        public Client Get(string ip, int port)
        {
            return Get(Name(ip, port));
        }

        /// <summary>
        /// 获取指定名字的客户端。如果未找到则返回 null。
        /// </summary>
        public Client Get(string name)
        {
            if (string.IsNullOrEmpty(name)) { return null; }
            lock (_clients)
            {
                Client client;
                if (_clients.TryGetValue(name, out client)) { return client; }
            }
            return null;
        }

        /// <summary>
        /// 添加客户端，如果已存在客户端则直接返回已存在的客户端。
        /// </summary>
        public Client Add(string ip, int port, int sendport = 0, bool wait = true)
        {
            Client client;
            var clientName = Name(ip, port);
            lock (_clients)
            {
                // An online client under the same name is returned as is. An offline one stays in
                // the dictionary and is reconnected below as the same instance.
                if (_clients.TryGetValue(clientName, out client))
                {
                    if (client.Online) { return client; }
                }
                else
                {
                    // IPAddress.Parse throws for an unparsable address, and for a null one, before
                    // anything is added to the dictionary.
                    var address = IPAddress.Parse(ip);
                    client = new Client(clientName, address, port, sendport);
                    client.Received = Received;
                    client.Closed = Closed;
                    _clients.Add(clientName, client);
                }
            }
            // Connecting happens outside the lock so a slow connect does not block other pool
            // calls. With wait false, the client is returned before the connect attempt finishes.
            if (wait) { client.Connect(false); } else { RuntimeUtility.InBackground(() => client.Connect(false)); }
            return client;
        }

        /// <summary>
        /// 移除客户端。
        /// </summary>
        public void Remove(string ip, int port)
        {
            Remove(Name(ip, port));
        }

        /// <summary>
        /// 移除客户端。
        /// </summary>
        public void Remove(string name)
        {
            if (string.IsNullOrEmpty(name)) { return; }
            lock (_clients)
            {
                Client client;
                if (_clients.TryGetValue(name, out client))
                {
                    // The client is closed before its entry is removed, all under the lock.
                    client.Close();
                    _clients.Remove(name);
                }
            }
        }

        /// <summary>
        /// 移除全部客户端。
        /// </summary>
        public void RemoveAll()
        {
            lock (_clients)
            {
                foreach (var client in _clients.Values.Map(x => x))
                {
                    // Failures from Close are swallowed so one bad client cannot stop the rest
                    // from closing or the dictionary from being cleared.
                    try { client.Close(); }
                    catch { }
                }
                _clients.Clear();
            }
        }

        void Received(Client client, byte[] bytes)
        {
            // Null or empty buffers never become packets.
            if (bytes == null || bytes.Length < 1) { return; }
            var packet = new Packet(client, bytes);
            lock (_packets)
            {
                _packets.Enqueue(packet);
                // The queue is capped at 65535 packets. Enqueuing the 65536th drops the oldest, so
                // unread data is lost first-in first-out.
                while (_packets.Count > 65535) { _packets.Dequeue(); }
            }
        }

        void Closed(Client client)
        {
            var name = client.Name;
            // After a client closes itself its name is free, and the next Add for that address
            // creates a new Client.
            lock (_clients) if (_clients.ContainsKey(name)) { _clients.Remove(name); }
        }

        /// <summary>
        /// 获取收到的报文数量。
        /// </summary>
        public int Packets { get { lock (_packets) { return _packets.Count; } } }

        /// <summary>
        /// 获取收到的报文。
        /// </summary>
        public Packet Receive()
        {
            // Returns null on an empty queue instead of throwing, so callers can poll in a loop.
            lock (_packets) { return _packets.Count < 1 ? null : _packets.Dequeue(); }
        }

        /// <summary>
        /// 发送数据。
        /// </summary>
        public string Send(string name, byte[] bytes)
        {
            var client = Get(name);
            // Errors and the client's own send result are both returned as text.
            if (client == null) { return "未找到客户端【" + name + "】。"; }
            return client.Send(bytes);
        }

        /// <summary>
        /// 清空收到的数据。
        /// </summary>
        public void Clear()
        {
            lock (_packets) { if (_packets.Count < 1) { return; } _packets.Clear(); }
        }

        /// <summary>
        /// 转换为 Json 实例。
        /// </summary>
        public Json ToJson()
        {
            var json = Json.NewObject();
            json.SetProperty("clients", Json.From(List()));
            json.SetProperty("packets", Packets);
            return json;
        }

        /// <summary>
        /// 格式化名字，规则为 IP:端口。
        /// </summary>
        public static string Name(string address, int port)
        {
            // An empty address yields ":port". An address holding colons, such as "::1" with port
            // 80, is bracketed to "[::1]:80" so the port stays separable.
            if (string.IsNullOrEmpty(address)) { return ":" + port; }
            if (address.Contains(":")) { address = "[" + address + "]"; } // 地址包含冒号的修改为 [ADDRESS]。
            return address + ":" + port;
        }
    }
}
