/*
 * Wraps a row-version value as a byte array and gives it value equality: two stamps are equal when
 * both arrays are null or when they hold the same bytes in the same order. The constructors and
 * the byte[] conversion store and return the caller's own array as it is. A ulong becomes its
 * eight BitConverter bytes, and the ulong conversion reads the first eight bytes back in that same
 * machine byte order.
 */
using System;

namespace Pegasus.Data.SqlTypes
{
	public class SqlTimeStamp
	{
		private byte[] m_value;
		public SqlTimeStamp() {}

		/// <summary>
		/// The cast throws InvalidCastException for any non-null object that is not a byte array;
		/// null passes through as a null array.
		/// </summary>
		public SqlTimeStamp( object value ) : this( (byte[]) value ){}
		public SqlTimeStamp( byte[] value )
		{
			m_value = value;
		}
		public SqlTimeStamp( ulong value )
		{
			m_value = BitConverter.GetBytes( value );
		}

		public override bool Equals(object obj)
		{
			if ( ! ( obj is SqlTimeStamp ) )
			{
				return false;
			}
			
			byte[] other = ((SqlTimeStamp) obj ).m_value;
			if ( other == null || m_value == null )
			{
				// If either array is null, the stamps are equal only when both are null.
				return other == m_value;
			}

			int length = m_value.Length;
			if ( length == other.Length )
			{
				for ( int i = 0; i < length; i ++ )
				{
					if ( m_value[i] != other[i] )
					{
						return false;
					}
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			// Built from the bytes, so equal stamps hash alike.
			int hash = 0;
			if ( m_value != null )
			{
				foreach ( byte b in m_value )
				{
					// For bytes {1, 2} the hash is 0*31+1 = 1, then 1*31+2 = 33.
					hash = hash * 31 + b;
				}
			}
			return hash;
		}

		public static bool operator == ( SqlTimeStamp a, SqlTimeStamp b )
		{
			if ( a.m_value == null )
			{
				return b.m_value == null;
			}
			else
			{
				return !( b.m_value == null ) && a.Equals( b );
			}
		}

		public static bool operator != ( SqlTimeStamp a, SqlTimeStamp b )
		{
			if ( a.m_value == null )
			{
				return !( b.m_value == null );
			}
			else
			{
				return b.m_value == null || !a.Equals( b );
			}
		}

		public static implicit operator SqlTimeStamp( byte[] value )
		{
			return new SqlTimeStamp( value );
		}

		public static implicit operator byte[]( SqlTimeStamp stamp )
		{
			return stamp.m_value;
		}

		public static implicit operator ulong( SqlTimeStamp stamp )
		{
			// BitConverter throws if the array has fewer than eight bytes.
			return BitConverter.ToUInt64( stamp.m_value, 0 );
		}
	}
}
