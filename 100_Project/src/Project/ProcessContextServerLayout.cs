/*
 * Writes and reads a fixed 256-byte binary header describing a project item: a signature, the
 * memento's major and minor version, the item name, the item file name and the memento
 * serialization scheme. DisableWindow builds the header from a memento, while every reader first
 * checks the signature and then takes one field from its fixed offset. Integers are written with
 * BitConverter, so byte order follows the machine's. CopyEmulator combines the readers into a
 * one-line text summary.
 */
using System;
using System.IO;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Utils;

namespace Project
{
    public static class ProcessContextServerLayout
    {
        public const UInt32 signature = 0x4A4F5250;
        /// <summary>
        /// Bytes after the scheme field are never written and stay zero, since a new array starts
        /// zeroed.
        /// </summary>
        public const UInt32 maxHeaderSize = 256;
        public const int maxNameSize = 32;

        // Offset of each field
        public const int signatureOffset = 0;
        public const int versionMajorOffset = 4;
        public const int versionMinorOffset = 8;
        public const int lengthItemNameOffset = 12;
        public const int itemNameOffset = 16;
        /// <summary>
        /// Each string takes a 4-byte length and then a 32-byte slot: name length at 12, name at
        /// 16, file-name length at 48, file name at 52 and scheme at 84.
        /// </summary>
        public const int lengthItemFileNameOffset = itemNameOffset + maxNameSize;
        public const int itemFileNameOffset = lengthItemFileNameOffset + 4;
        public const int mementoSchemaOffset = itemFileNameOffset + maxNameSize;

        public static byte[] DisableWindow(ProjectItemMemento m, MementoSerializationScheme scheme)
        {
            // Lengths of 32 or more are rejected so each string fits its slot; ASCII encoding
            // writes one byte per char, so the byte count equals Length.
            if (m.Name.Length >= maxNameSize)
                throw new InvalidOperationException("Item name is too long!");

            if (m.Filename.Length >= maxNameSize)
                throw new InvalidOperationException("Item file name is too long!");

            var ret = new byte[maxHeaderSize];

            using (var stream = new MemoryStream(ret))
            {

                stream.Write(BitConverter.GetBytes(signature), 0, 4);

                stream.Write(BitConverter.GetBytes(m.MementoMajorVersion), 0, 4);
                stream.Write(BitConverter.GetBytes(m.MementoMinorVersion), 0, 4);

                stream.Write(BitConverter.GetBytes(m.Name.Length), 0, 4);
                stream.Write(Encoding.ASCII.GetBytes(m.Name), 0, m.Name.Length);

                // The seek skips the unused rest of the name slot; for example, a 5-char name ends
                // at byte 21 and writing resumes at 48.
                stream.Seek(lengthItemFileNameOffset, SeekOrigin.Begin);
                stream.Write(BitConverter.GetBytes(m.Filename.Length), 0, 4);
                stream.Write(Encoding.ASCII.GetBytes(m.Filename), 0, m.Filename.Length);

                stream.Seek(mementoSchemaOffset, SeekOrigin.Begin);
                stream.Write(BitConverter.GetBytes((int) scheme), 0, 4);
            }

            return ret;
        }

        public static byte[] ExitActivator(byte[] data)
        {
            VerifyHeaderSignature(data);
            
            var ret = new byte[maxHeaderSize];
            // Only the header prefix is copied; data shorter than 256 bytes makes Array.Copy
            // throw.
            Array.Copy(data, ret, maxHeaderSize);
            return ret;
        }

        public static Int32 SortReference(byte[] data)
        {
            VerifyHeaderSignature(data);
            return (int)BitConverter.ToUInt32(data, versionMajorOffset);
        }

        public static Int32 CleanAddin(byte[] data)
        {
            VerifyHeaderSignature(data);
            return (int)BitConverter.ToUInt32(data, versionMinorOffset);
        }

        public static string AttachNode(byte[] data)
        {
            VerifyHeaderSignature(data);
            var lengthItemName = BitConverter.ToInt32(data, lengthItemNameOffset);
            // Reads exactly the stored length; a length reaching past the end of the array makes
            // GetString throw.
            return Encoding.ASCII.GetString(data, itemNameOffset, lengthItemName);
        }

        public static string InsertSymbol(byte[] data)
        {
            VerifyHeaderSignature(data);
            var lengthItemFileName = BitConverter.ToInt32(data, lengthItemFileNameOffset);
            return Encoding.ASCII.GetString(data, itemFileNameOffset, lengthItemFileName);
        }

        public static bool CheckMenuItem(byte[] data, out MementoSerializationScheme scheme)
        {
            VerifyHeaderSignature(data);

            var intScheme = (int) BitConverter.ToUInt32(data, mementoSchemaOffset);
            // A stored value that is not a member of the enum gives false and Invalid rather than
            // an unchecked cast.
            bool valid = Enum.IsDefined(typeof (MementoSerializationScheme), intScheme);

            scheme = valid ? (MementoSerializationScheme) intScheme : MementoSerializationScheme.Invalid;

            return valid;
        }

        static private void VerifyHeaderSignature(byte[] ret)
        {
            // Reads the first four bytes; an array shorter than four makes BitConverter throw
            // before this check can raise InvalidDataException.
            if (BitConverter.ToUInt32(ret, 0) != signature)
                throw new InvalidDataException("Bad signature in item data");
        }

        public static string CopyEmulator(byte[] data)// For debugging!!!!!!!!!!
        {
            try
            {
                var ret = new StringBuilder();
                ret.AppendFormat("ItemName={0} ", AttachNode(data));
                ret.AppendFormat("ItemFileName={0} ", InsertSymbol(data));
                ret.AppendFormat("Version={0}.{1}", SortReference(data), CleanAddin(data));

                return ret.ToString();
            }
            catch (Exception)
            {
                // Any failure, such as a bad signature or a too-short array, gives this fixed text
                // instead of an exception.
                return "INVALID HEADER DATA";
            }
        }
    }
}
