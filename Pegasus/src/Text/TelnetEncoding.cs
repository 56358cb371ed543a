using System;
using System.Text;

namespace Pegasus.Text
{
	/// <summary>
	/// Encoding of the telnet protocol: one byte per character, and the telnet negotiation
	/// sequences (IAC ...) dropped from the input.
	/// </summary>
	public class TelnetEncoding : Encoding
	{
		private const byte IAC = 255;
		private const byte SB = 250;
		private const byte SE = 240;
		private const byte WILL = 251;

		// Decoder states: plain data, after IAC, before the option byte of WILL/WONT/DO/DONT,
		// inside a subnegotiation, and after IAC inside a subnegotiation.
		private const int STATE_DATA = 0;
		private const int STATE_IAC = 1;
		private const int STATE_OPTION = 2;
		private const int STATE_SUB = 3;
		private const int STATE_SUB_IAC = 4;

		public override int GetByteCount( char[] chars, int index, int count )
		{
			return count;
		}

		public override int GetBytes( char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex )
		{
			for ( int i = 0; i < charCount; i ++ )
			{
				char c = chars[ charIndex + i ];
				bytes[ byteIndex + i ] = (byte) ( c > 255 ? '?' : c );
			}
			return charCount;
		}

		public override int GetCharCount( byte[] bytes, int index, int count )
		{
			int state = STATE_DATA;
			return Decode( bytes, index, count, null, 0, ref state );
		}

		public override int GetChars( byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex )
		{
			int state = STATE_DATA;
			return Decode( bytes, byteIndex, byteCount, chars, charIndex, ref state );
		}

		public override int GetMaxByteCount( int charCount )
		{
			return charCount;
		}

		public override int GetMaxCharCount( int byteCount )
		{
			return byteCount;
		}

		/// <summary>
		/// Gets a decoder that keeps its place in a negotiation sequence split across reads.
		/// </summary>
		public override Decoder GetDecoder()
		{
			return new TelnetDecoder();
		}

		/// <summary>
		/// Copies the data bytes to chars (or only counts them when chars is null) and skips the
		/// negotiation sequences; IAC IAC stands for the data byte 255.
		/// </summary>
		private static int Decode( byte[] bytes, int index, int count, char[] chars, int charIndex, ref int state )
		{
			int n = 0;
			for ( int i = index; i < index + count; i ++ )
			{
				byte b = bytes[i];
				bool data = false;
				switch ( state )
				{
					case STATE_DATA:
						if ( b == IAC ) state = STATE_IAC;
						else data = true;
						break;
					case STATE_IAC:
						if ( b == IAC ) { data = true; state = STATE_DATA; }
						else if ( b == SB ) state = STATE_SUB;
						else if ( b >= WILL ) state = STATE_OPTION;
						else state = STATE_DATA;
						break;
					case STATE_OPTION:
						state = STATE_DATA;
						break;
					case STATE_SUB:
						if ( b == IAC ) state = STATE_SUB_IAC;
						break;
					case STATE_SUB_IAC:
						state = ( b == SE ) ? STATE_DATA : STATE_SUB;
						break;
				}

				if ( data )
				{
					if ( chars != null )
					{
						chars[ charIndex + n ] = (char) b;
					}
					n ++;
				}
			}
			return n;
		}

		private class TelnetDecoder : Decoder
		{
			private int m_state = STATE_DATA;

			public override int GetCharCount( byte[] bytes, int index, int count )
			{
				int state = m_state;
				return Decode( bytes, index, count, null, 0, ref state );
			}

			public override int GetChars( byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex )
			{
				return Decode( bytes, byteIndex, byteCount, chars, charIndex, ref m_state );
			}
		}
	}
}
