/*
 * Defines a PLC connection as typed reads and writes addressed by a string. Every operation throws
 * NotImplementedException until a subclass overrides it, so each connection type supports only the
 * value types it implements.
 */
using System;

namespace PlcComm
{
	abstract class ConnectionBase : IDisposable
	{
		/// <summary>
		/// Does nothing by default, so subclasses without resources need not override it, and
		/// callers can still wrap any connection in using.
		/// </summary>
		public virtual void Dispose()
		{
		}

		/// <summary>
		/// Each read returns one value of the named type from the address; the address format is
		/// left entirely to the overriding class.
		/// </summary>
		public virtual bool Boolean(string address) { throw new NotImplementedException(); }
		public virtual byte Byte(string address) { throw new NotImplementedException(); }
		public virtual short Int16(string address) { throw new NotImplementedException(); }
		public virtual int Int32(string address) { throw new NotImplementedException(); }
		public virtual long Int64(string address) { throw new NotImplementedException(); }
		public virtual ushort UInt16(string address) { throw new NotImplementedException(); }
		public virtual uint UInt32(string address) { throw new NotImplementedException(); }
		public virtual ulong UInt64(string address) { throw new NotImplementedException(); }
		public virtual float Single(string address) { throw new NotImplementedException(); }
		public virtual double Double(string address) { throw new NotImplementedException(); }
		/// <summary>
		/// The writes mirror the reads with one overload per value type, and the compiler picks one
		/// from the argument's static type, so Write(a, 1) calls the int version.
		/// </summary>
		public virtual void Write(string address, bool value) { throw new NotImplementedException(); }
		public virtual void Write(string address, byte value) { throw new NotImplementedException(); }
		public virtual void Write(string address, short value) { throw new NotImplementedException(); }
		public virtual void Write(string address, int value) { throw new NotImplementedException(); }
		public virtual void Write(string address, long value) { throw new NotImplementedException(); }
		public virtual void Write(string address, ushort value) { throw new NotImplementedException(); }
		public virtual void Write(string address, uint value) { throw new NotImplementedException(); }
		public virtual void Write(string address, ulong value) { throw new NotImplementedException(); }
		public virtual void Write(string address, float value) { throw new NotImplementedException(); }
		public virtual void Write(string address, double value) { throw new NotImplementedException(); }

	}
}
