/*
 * Collects values as bytes in a growable in-memory buffer, appending each write at the current
 * position. Numbers and booleans are stored with BitConverter in the machine's byte order. A
 * string is stored as its UTF-8 byte count followed by those bytes, so 'abc' adds 4 + 3 = 7 bytes.
 */
using System;
using System.Text;

namespace BRASATEC.Data.IO
{
	public class MemoryFile
	{
		private byte[] abytBuffer;
		private uint uiPosition = 0;
		private uint uiSize = 0;
		private uint uiGrowBy = 1024;

		/// <summary>
		/// Returns a copy holding only the written bytes, without the spare capacity.
		/// </summary>
		public byte[] BufferContents { get { byte[] ab = new byte[uiSize]; Array.Copy(abytBuffer, 0, ab, 0, uiSize); return ab; } }
		public uint Length { get { return uiSize; } }

		public MemoryFile()
		{
			abytBuffer = new byte[uiGrowBy];
			if(abytBuffer == null) throw new OutOfMemoryException();
		}

		public MemoryFile(uint uiGrowBy)
		{
			this.uiGrowBy = uiGrowBy;
			abytBuffer = new byte[this.uiGrowBy];
			if(abytBuffer == null) throw new OutOfMemoryException();
		}

		public uint Write(byte[] abytBuf)
		{
			if(abytBuf == null) throw new ArgumentNullException();

			uint ui = Convert.ToUInt32(abytBuf.Length);
			if((uiPosition + ui) > abytBuffer.Length)
			{
				// The buffer grows in whole steps of uiGrowBy. With the default of 1024, a
				// 1024-byte buffer at position 1000 that is asked for 100 bytes grows to 2048.
				uint uiNewBufferSize = Convert.ToUInt32(abytBuffer.Length) + uiGrowBy;
				while(uiPosition + ui > uiNewBufferSize)
					uiNewBufferSize += uiGrowBy;

				byte[] abyt = new byte[uiNewBufferSize];
				abytBuffer.CopyTo(abyt, 0);
				abytBuffer = abyt;
				GC.Collect();
			}

			abytBuf.CopyTo(abytBuffer, uiPosition);
			uiPosition += ui;
			if(uiPosition > uiSize)
				uiSize = uiPosition;

			return ui;
		}

		public uint Write(uint uiValue)
		{
			return Write(BitConverter.GetBytes(uiValue));
		}

		public uint Write(int iValue)
		{
			return Write(BitConverter.GetBytes(iValue));
		}

		public uint Write(ushort uiValue)
		{
			return Write(BitConverter.GetBytes(uiValue));
		}

		public uint Write(short iValue)
		{
			return Write(BitConverter.GetBytes(iValue));
		}

		public uint Write(bool b)
		{
			return Write(BitConverter.GetBytes(b));
		}

		public uint Write(double dValue)
		{
			return Write(BitConverter.GetBytes(dValue));
		}

		public uint Write(string str)
		{
			byte[] abyt = Encoding.UTF8.GetBytes(str);
			return Write(abyt.Length) + Write(abyt);
		}
	}
}
