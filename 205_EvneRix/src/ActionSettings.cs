using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Globalization;

namespace EvneRix
{
    /// <summary>
    /// Turns a resource stream into bytes. A flag word in the header says whether the payload is
    /// DES-encrypted (0x2), deflate-compressed (0x8), both, or neither.
    /// </summary>
    class ActionSettings
    {
        private static readonly object syncRoot;
        private static readonly int decryptCapacity = int.MaxValue;
        private static readonly int inflateCapacity = int.MinValue;
        private static readonly MemoryStream decryptBuffer = null;
        private static readonly MemoryStream inflateBuffer = null;

        static ActionSettings()
        {
            decryptBuffer = StoreHelper.ChangeLine(0);
            inflateBuffer = StoreHelper.ChangeLine(0);
            syncRoot = FunctionEditor.ChangeLine();
        }

        public ActionSettings()
        {
        }

        /// <summary>
        /// Takes the 16 hex digits after "PublicKeyToken=" in the full name. 16 hex digits fill one
        /// 64-bit long, giving 8 bytes. Returns null when there is no token, when it starts with
        /// 'n', or when anything throws.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                string assemblyFullName = VectorSettings.ChangeLine(assembly);
                int start = DirectoryTree.ChangeLine(assemblyFullName, "PublicKeyToken=");
                if (start < 0) start = DirectoryTree.ChangeLine(assemblyFullName, "publickeytoken=");
                if (start < 0) return null;
                start += "PublicKeyToken=".Length;
                if (ActionToken.ChangeLine(assemblyFullName, start) == 'n' || ActionToken.ChangeLine(assemblyFullName, start) == 'N') return null;
                string publicKeyString = ActionEditor.ChangeLine(assemblyFullName, start, 16);
                long encodedPublicKey = PluginContext.ChangeLine(publicKeyString, NumberStyles.HexNumber);
                var pk = TreeNodeContext.ChangeLine(encodedPublicKey);
                MethodCollection.ChangeLine(pk);
                return pk;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// decryptBuffer and inflateBuffer are shared static buffers reset to position 0 on each
        /// call. The lock keeps two callers from writing into the same buffer.
        /// </summary>
        internal static byte[] UncheckSolution(Stream stream)
        {
            byte[] result;
            object obj;
            DriveSite.ChangeLine(obj = ActionSettings.syncRoot);
            try
            {
                result = IncreaseSelection(97, stream);
            }
            finally
            {
                ResourceInvoker.ChangeLine(obj);
            }
            return result;
        }

        /// <summary>
        /// The key argument is not used; 97 is passed on. If taking the lock throws
        /// HostProtectionException, decoding runs without it.
        /// </summary>
        internal static byte[] ExitDrive(long key, Stream stream)
        {
            try
            {
                return UncheckSolution(stream);
            }
            catch (System.Security.HostProtectionException)
            {
                return IncreaseSelection(97, stream);
            }
        }

        internal static byte[] IncreaseSelection(long key, Stream stream)
        {
            Stream baseStream = stream;
            MemoryStream memoryStream = null;
            // The first value read is the flag word; the two complements cancel out. The next
            // three reads are skipped.
            var values = (ushort)ActivatorDictionary.ChangeLine(stream);
            values = (ushort)~values;
            values = (ushort)~values;
            for (int i = 1; i < 4; i++)
                ActivatorDictionary.ChangeLine(stream);
            if ((values & 0x2) != 0)
            {
                DESCryptoServiceProvider des = ConditionOptions.ChangeLine();
                // After the header come an 8-byte IV and then an 8-byte key.
                byte[] iv = new byte[8];
                SymbolManager.ChangeLine(stream, iv, 0, 8);
                VectorList.ChangeLine(des, iv);
                byte[] desKey = new byte[8];
                SymbolManager.ChangeLine(stream, desKey, 0, 8);
                bool same = true;
                foreach (byte b in desKey)
                {
                    if (b != 0)
                    {
                        same = false;
                        break;
                    }
                }
                if (same)
                    desKey = GetPublicKeyToken(AddinAttribute.ChangeLine());
                AssistantLayout.ChangeLine(des, desKey);
                if (decryptBuffer == null)
                {
                    if (ActionSettings.decryptCapacity == int.MaxValue)
                        StreamManager.ChangeLine(decryptBuffer, (int)FormToken.ChangeLine(stream));
                    else
                        StreamManager.ChangeLine(decryptBuffer, ActionSettings.decryptCapacity);
                }
                AddinResolver.ChangeLine(decryptBuffer, 0L);
                ICryptoTransform transform = StoreCollection.ChangeLine(des);
                int blockSize = TextFileResolver.ChangeLine(transform);
                ProcessList.ChangeLine(transform);
                byte[] deBytes = new byte[ProcessList.ChangeLine(transform)];
                byte[] enBytes = new byte[TextFileResolver.ChangeLine(transform)];
                // Full blocks are decrypted while another whole block fits before the end. The
                // final call gets the rest. Example: position 20, length 52, block 8 gives loop
                // blocks at 20, 28 and 36, then a final 8 bytes from 44.
                int rem = (int)FunctionStream.ChangeLine(stream);
                int l;
                for (; rem + blockSize < FormToken.ChangeLine(stream); rem += blockSize)
                {
                    SymbolManager.ChangeLine(stream, enBytes, 0, blockSize);
                    l = GroupTree.ChangeLine(transform, enBytes, 0, blockSize, deBytes, 0);
                    PaneList.ChangeLine(decryptBuffer, deBytes, 0, l);
                }
                SymbolManager.ChangeLine(stream, enBytes, 0, (int)(FormToken.ChangeLine(stream) - rem));
                byte[] finalBytes = StubService.ChangeLine(transform, enBytes, 0, (int)(FormToken.ChangeLine(stream) - rem));
                PaneList.ChangeLine(decryptBuffer, finalBytes, 0, finalBytes.Length);
                baseStream = decryptBuffer;
                AddinResolver.ChangeLine(baseStream, 0L);
                memoryStream = decryptBuffer;
            }
            if ((values & 0x8) != 0)
            {
                if (inflateBuffer == null)
                {
                    if (inflateCapacity == int.MinValue)
                        StreamManager.ChangeLine(inflateBuffer, (int)FormToken.ChangeLine(baseStream) * 2);
                    else
                        StreamManager.ChangeLine(inflateBuffer, inflateCapacity);
                }
                AddinResolver.ChangeLine(inflateBuffer, 0L);
                DeflateStream deflateStream = AssemblyStack.ChangeLine(baseStream, CompressionMode.Decompress);
                // Output is copied in chunks of up to 1000 bytes. The loop stops after the first
                // read shorter than 1000.
                int nRead = 1000;
                byte[] fresh = new byte[nRead];
                do
                {
                    nRead = SymbolManager.ChangeLine(deflateStream, fresh, 0, nRead);
                    if (nRead > 0)
                        PaneList.ChangeLine(inflateBuffer, fresh, 0, nRead);
                }
                while (nRead >= 1000);
                memoryStream = inflateBuffer;
            }
            // With neither flag set, the bytes from the current position to the end of the
            // original stream are returned unchanged.
            if (memoryStream != null) return ToolbarAttribute.ChangeLine(memoryStream);
            var save = new byte[FormToken.ChangeLine(stream) - FunctionStream.ChangeLine(stream)];
            SymbolManager.ChangeLine(stream, save, 0, save.Length);
            return save;
        }
    }
}
