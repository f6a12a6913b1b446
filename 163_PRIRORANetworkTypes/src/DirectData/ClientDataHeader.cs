/*
 * Builds and reads a fixed 256-byte header placed in front of project item data. MakeDataHeader
 * writes a signature, two version numbers and a length-prefixed ASCII name and file name at fixed
 * offsets. The getters read those same offsets back, and each first checks the signature, so data
 * that does not start with it throws InvalidDataException.
 */
using System;
using System.IO;
using System.Text;

namespace PRIRORA.NetworkTypes.DirectData
{
	public static class ClientDataHeader
	{
		public const uint HeaderLength = 256;
		/// <summary>
		/// The name field runs from offset 16 to 48, 32 bytes, and the checks below accept at most
		/// 31 characters.
		/// </summary>
		public const int MaxstringLength = 32;
		public const uint ProjectItemDataSignature = 0x4A4F5250;//'PROJ'

		public const int SignatureOffset = 0;
		public const int MajorVersionOffset = 4;
		public const int MinorVersionOffset = 8;
		public const int ItemNameLengthOffset = 12;
		public const int ItemNameOffset = 16;
		public const int ItemFileNameLengthOffset = 48;
		public const int ItemFileNameOffset = 52;

		public static byte[] MakeDataHeader( ProjectItemMemento clientItemMemento )
		{
			if( clientItemMemento.Name.Length >= MaxstringLength )
			{
				throw new InvalidOperationException("Item name is too long!");
			}
			if( clientItemMemento.Filename.Length >= MaxstringLength )
			{
				throw new InvalidOperationException("Item file name is too long!");
			}

			var bytes = new byte[HeaderLength];

			using( var writeStream = new MemoryStream( bytes ) )
			{
				// BitConverter uses the machine byte order, and the getters read with that same
				// order.
				writeStream.Write( BitConverter.GetBytes( ProjectItemDataSignature ), 0, 4 );
				writeStream.Write( BitConverter.GetBytes( clientItemMemento.MementoMajorVersion ), 0, 4 );
				writeStream.Write( BitConverter.GetBytes( clientItemMemento.MementoMinorVersion ), 0, 4 );

				writeStream.Write( BitConverter.GetBytes( clientItemMemento.Name.Length ), 0, 4 );
				// ASCII gives one byte per character, with non-ASCII turned into '?', so
				// Name.Length is also the byte count.
				writeStream.Write( Encoding.ASCII.GetBytes( clientItemMemento.Name ), 0, clientItemMemento.Name.Length );

				// Moves to the fixed file-name slot; the bytes skipped after a short name stay
				// zero from the new array.
				writeStream.Seek( ItemFileNameLengthOffset, SeekOrigin.Begin );
				writeStream.Write( BitConverter.GetBytes( clientItemMemento.Filename.Length ), 0, 4 );
				writeStream.Write( Encoding.ASCII.GetBytes( clientItemMemento.Filename ), 0, clientItemMemento.Filename.Length );
			}

			// The MemoryStream writes straight into bytes, so the returned array holds the header
			// and any unwritten bytes up to 256 stay zero.
			return bytes;
		}

		public static byte[] ExtractDataheader(byte[] data)
		{
			TestSignature( data);
			var headerData = new byte[HeaderLength];
			// Throws if data holds fewer than 256 bytes.
			Array.Copy( data, headerData, HeaderLength);

			return headerData;
		}

		public static int GetMajorVersion(byte[] data)
		{
			TestSignature(data);
			return (int) BitConverter.ToUInt32( data, MajorVersionOffset);
		}
		public static int GetMinorVersion(byte[] data)
		{
			TestSignature(data);
			return (int) BitConverter.ToUInt32( data, MinorVersionOffset);
		}
		public static string GetItemName(byte[] data)
		{
			TestSignature(data);
			var nameLength = BitConverter.ToInt32( data, ItemNameLengthOffset);
			// The stored length sets how many bytes are decoded; for example, length 7 reads bytes
			// 16 to 22.
			return Encoding.ASCII.GetString (data, ItemNameOffset, nameLength);
		}
		public static string GetItemFileName(byte[] data)
		{
			TestSignature(data);
			
			var nameLength = BitConverter.ToInt32( data, ItemFileNameLengthOffset);
			return Encoding.ASCII.GetString (data, ItemFileNameOffset, nameLength);
		}

		private static void TestSignature( byte[] data )
		{
			// Data shorter than 4 bytes makes BitConverter throw an argument exception before any
			// comparison.
			if( BitConverter.ToUInt32( data, SignatureOffset) != ProjectItemDataSignature)
			{
				throw new InvalidDataException("Bad signature in item data");
			}
		}

		public static string GetHeaderDataDiagnosticString(byte[] data)
		{
			try
			{
				var sb = new StringBuilder();
				sb.AppendFormat("ItemName={0} ", GetItemName(data));
				sb.AppendFormat("ItemFileName={0} ", GetItemFileName(data));
				sb.AppendFormat("Version={0}.{1}", GetMajorVersion(data),GetMinorVersion(data));

				return sb.ToString();
			}
			catch(Exception)
			{
				// Any failure, such as a bad signature or data that is too short, gives this fixed
				// text instead of an exception.
				return "INVALID HEADER DATA";
			}
		}		
	}
}
