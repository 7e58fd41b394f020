/*
 * Captures one buffer received from a TCP client as a snapshot: the client's endpoints, the
 * creation time, the raw bytes, their text and the non-empty trimmed lines. Pool builds one Packet
 * per non-empty buffer and queues it. ToJson renders the packet for reporting, with the bytes as
 * uppercase hex.
 */
using Apewer;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;

namespace MesKeeper.TcpAgent
{
    /// <summary>
    /// 客户端及其收到的数据。
    /// </summary>
    public sealed class Packet : IToJson
    {
        Client _client;

        /// <summary>
        /// 返回一个值，该值用于确定 IP 地址和端口号。
        /// </summary>
        public IPEndPoint Local { get; private set; }

        /// <summary>
        /// 返回指定终结点上的 System.Net.IPEndPoint。
        /// </summary>
        public IPEndPoint Remote { get; private set; }

        /// <summary>
        /// 获取字节数组。
        /// </summary>
        public byte[] Bytes { get; private set; }

        /// <summary>
        /// 获取文本。
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// 获取文本按回车分割后的行。
        /// </summary>
        public string[] Lines { get; private set; }

        /// <summary>
        /// 获取创建此实例的时间。
        /// </summary>
        public DateTime Created { get; private set; }

        /// <summary>
        /// 初始化 Packet 类的新实例。
        /// </summary>
        public Packet(Client client, byte[] bytes)
        {
            // Only the client is checked. Empty or missing byte arrays are filtered out by Pool
            // before a Packet is built.
            if (client == null) { throw new ArgumentNullException("client"); }
            this._client = client;
            this.Created = DateTime.Now;
            // The endpoints are read from the client once, so the packet keeps the values the
            // client had when the data arrived.
            this.Local = client.Local;
            this.Remote = client.Remote;
            this.Bytes = bytes;
            this.Text = bytes.Text();
            // 分割行。
            var rows = this.Text.Split('\r', '\n');
            var list = new List<string>(rows.Length);
            for (int i = 0; i < rows.Length; i++)
            {
                var row = rows[i].ToTrim();
                if (!row.IsEmpty()) { list.Add(row); }
            }
            this.Lines = list.ToArray();
        }

        /// <summary>
        /// 转换为 Json 实例。
        /// </summary>
        public Json ToJson()
        {
            var json = Json.NewObject();
            json.SetProperty("created", Created.Lucid(true, true, true, true));
            json.SetProperty("local", Local.ToJson());
            json.SetProperty("remote", Remote.ToJson());
            // Bytes are written as uppercase hex so binary payloads stay readable in JSON next to
            // their decoded text.
            json.SetProperty("bytes", Apewer.BytesUtility.ToHex(Bytes).Upper());
            json.SetProperty("text", Text);
            json.SetProperty("lines", Json.From(Lines));
            return json;
        }
    }
}
