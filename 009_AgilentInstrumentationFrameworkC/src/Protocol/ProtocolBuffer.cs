/*
 * Carries a byte array as event arguments, plus two untyped slots for extra data. ProtocolHandle
 * wraps its handler's bytes in one before firing a receive event.
 */
using System;

namespace Agilent.Instrumentation.Framework.Comm.Protocol
{
	/// <summary>
	/// Byte buffer passed with protocol events.
	/// </summary>
	public class ProtocolBuffer : EventArgs
	{
		private byte[] _Bytes;
		private object _extra;
		private object _extra2;

		public object Extra
		{
			get
			{
				return _extra;
			}
			set
			{
				_extra = value;
			}
		}
		
		public object Extra2
		{
			get
			{
				return _extra2;
			}
			set
			{
				_extra2 = value;
			}
		}

		public byte[] Bytes
		{
			get
			{
				return _Bytes;
			}
			set
			{
				_Bytes = value;
			}
		}

		public ProtocolBuffer()
		{}

		public ProtocolBuffer(byte[] _Buffer)
		{
			// Keeps a reference to the given array, not a copy.
			this.Bytes = _Buffer;
		}
	}
}
