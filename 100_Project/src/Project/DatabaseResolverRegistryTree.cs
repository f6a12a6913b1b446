using System;
using System.IO;
using System.Text;

using PRIRORA.NetworkTypes;

namespace Project
{
    /// <summary>
    /// Methods for saving and loading local show files
    /// </summary>
    public static class DatabaseResolverRegistryTree
    {
        /// <summary>
        /// Length in bytes of the header of an item
        /// </summary>
        public const uint urlList = 256;

        /// <summary>
        /// Memento Name and FileName must be shorter than this length
        /// </summary>
        public const int cancelInitialized = 32;

        /// <summary>
        /// Signature at the start of every item header
        /// </summary>
        public const uint parentVersion = 0x4A4F5250;

        /// <summary>
        /// offsets to file metadata in file header
        /// </summary>
        public const int childUrl = 0;
        /// <summary>
        /// Header layout: 0 signature, 4 major version, 8 minor version, 12 name length, 16 name
        /// bytes (32 reserved), 48 file name length, 52 file name bytes (32 reserved), 84
        /// serialization scheme; the rest of the 256 bytes stays zero.
        /// </summary>
        public const int userDataID = 4;
        public const int categoryID = 8;
        public const int keywordsCount = 12;
        public const int queryCache = 16;
        public const int containerCollection = 48;
        public const int categoryEnabled = 52;
        public const int lineList = 84;

        /// <summary>
        /// Serialise a memento to a byte array
        /// </summary>
        /// <param name="memento"></param>
        /// <param name="scheme"></param>
        /// <returns></returns>
        public static byte[] SortForm(ProjectItemMemento memento, MementoSerializationScheme scheme)
        {
            // Check user parameters
            if (memento.Name.Length >= DatabaseResolverRegistryTree.cancelInitialized)
                throw new InvalidOperationException("Item name is too long!");

            // Lengths must stay below 32 so each string fits its 32-byte slot; a 32-character name
            // written at 16 would run into the file name length field at 48.
            if (memento.Filename.Length >= DatabaseResolverRegistryTree.cancelInitialized)
                throw new InvalidOperationException("Item file name is too long!");

            // Totally self-contained
            byte[] header = new byte[urlList];
            // The stream wraps the fixed 256-byte array and cannot grow, so writing past the end
            // throws instead of enlarging the header.
            using (MemoryStream stream = new MemoryStream(header))
            {
                // BitConverter writes in the machine's byte order, and the readers below decode
                // with the same order.
                stream.Write( BitConverter.GetBytes( parentVersion ), 0, 4 );

                stream.Write(BitConverter.GetBytes(memento.MementoMajorVersion), 0, 4);
                stream.Write(BitConverter.GetBytes(memento.MementoMinorVersion), 0, 4);

                stream.Write(BitConverter.GetBytes(memento.Name.Length), 0, 4);
                // The byte count comes from the string length, which matches the ASCII byte count
                // because ASCII uses one byte per character; characters outside ASCII are written
                // as '?'.
                stream.Write(Encoding.ASCII.GetBytes(memento.Name), 0, memento.Name.Length);

                // Skip to the file name length field, leaving the unused part of the name slot as
                // zero.
                stream.Seek(48, SeekOrigin.Begin);

                stream.Write(BitConverter.GetBytes(memento.Filename.Length), 0, 4);
                stream.Write(Encoding.ASCII.GetBytes(memento.Filename), 0, memento.Filename.Length);

                // The scheme is written as an int at 84, where HideMethod reads it back.
                stream.Seek(84, SeekOrigin.Begin);
                stream.Write(BitConverter.GetBytes((int)scheme), 0, 4);
            }

            return header;
        }


        /// <summary>
        /// Load the complete header from a data file and return the header as a byte buffer
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] LoadWindow(byte[] data)
        {
            // Check the signature before copying, so data that is not a show item fails with
            // InvalidDataException instead of returning a header that looks valid.
            ExtractBuilder(data);

            byte[] header = new byte[urlList];
            // Throws if data is shorter than 256 bytes; any bytes after the header are ignored.
            Array.Copy(data, header, urlList);

            return header;
        }


        /// <summary>
        /// Get the major file version from the data file header
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public static int QuoteSymbol(byte[] header)
        {
            ExtractBuilder(header);
            return (int)BitConverter.ToUInt32(header, DatabaseResolverRegistryTree.userDataID);
        }


        /// <summary>
        /// Get the minor file version from the data file header
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public static int RebuildImage(byte[] header)
        {
            ExtractBuilder(header);
            return (int)BitConverter.ToUInt32(header, DatabaseResolverRegistryTree.categoryID);
        }


        /// <summary>
        /// Load the memento item name from the header buffer
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public static string ResolveDockingPane(byte[] header)
        {
            ExtractBuilder(header);

            // The stored length is not bounds-checked here; a corrupt length over 32 reads into
            // later fields, and one past the buffer makes GetString throw.
            int length = BitConverter.ToInt32( header, keywordsCount );
            return Encoding.ASCII.GetString( header, DatabaseResolverRegistryTree.queryCache, length );
        }


        /// <summary>
        /// Load the memento item file name from the header buffer
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public static string CheckMenuItem(byte[] header)
        {
            ExtractBuilder(header);

            // The same rule applies to the file name length read from offset 48.
            int length = BitConverter.ToInt32( header, containerCollection );
            return Encoding.ASCII.GetString( header, DatabaseResolverRegistryTree.categoryEnabled, length );
        }


        /// <summary>
        /// get the memento serialization scheme
        /// </summary>
        /// <param name="header"></param>
        /// <param name="scheme"></param>
        /// <returns></returns>
        public static bool HideMethod(byte[] header, out MementoSerializationScheme scheme)
        {
            ExtractBuilder(header);

            // An unknown value gives e_Undefined and false instead of an out-of-range enum cast.
            int value = (int)BitConverter.ToUInt32(header, DatabaseResolverRegistryTree.lineList);
            bool isValidEnum = Enum.IsDefined(typeof(MementoSerializationScheme), value);

            scheme = isValidEnum ? (MementoSerializationScheme)value : MementoSerializationScheme.e_Undefined;
            return isValidEnum;
        }


        /// <summary>
        /// This will cause an expected invalid data exception if the buffer doesn't hold a show file header
        /// </summary>
        /// <param name="header"></param>
        private static void ExtractBuilder(byte[] header)
        {
            // Every reader calls this first. A buffer shorter than 4 bytes makes BitConverter
            // throw ArgumentException rather than InvalidDataException.
            if (BitConverter.ToUInt32(header, DatabaseResolverRegistryTree.childUrl) != DatabaseResolverRegistryTree.parentVersion)
                throw new InvalidDataException("Bad signature in item data");
        }


        /// <summary>
        /// Describe the memento details held in a header
        /// </summary>
        public static string DisposeDirectory(byte[] header)
        {
            // Any failure while reading, whether a bad signature, a short buffer or a bad length,
            // gives the fixed text instead of an exception.
            try
            {
                StringBuilder builder = new StringBuilder();

                // Item name got from header
                builder.AppendFormat("ItemName={0} ", ResolveDockingPane(header));

                // Item file name got from header
                builder.AppendFormat("ItemFileName={0} ", CheckMenuItem(header));

                // Item version from header
                builder.AppendFormat("Version={0}.{1}", QuoteSymbol(header), RebuildImage(header));

                return builder.ToString();
            }
            catch (Exception)
            {
                return "INVALID HEADER DATA";
            }
        }
    }
}
