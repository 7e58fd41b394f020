using Apewer;

using System;

namespace MesKeeper.Eap.Messages
{
	/// <summary>
	/// 事件消息。创建时即推送给 WebSocket 的全部客户端，文本为 {"event": 名称, "data": 数据}。
	/// </summary>
	public class EventMessage<TName, TData>
	{

		public TName Event { get; }

		public TData Data { get; }

		public EventMessage(TName name, TData data)
		{
			Event = name;
			Data = data;
			if (WebSocket.Online) WebSocket.Send(Json.From(new { @event = name, data }, true).ToString());
		}

	}
}
