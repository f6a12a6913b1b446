using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    public class PageProvider : SymbolFactoryAspectToken
    {
        public PageProvider()
        {
            message = new byte[c_headerLength + c_bufferLength];
            // The MemoryStream wraps a fixed array and cannot grow, so writing past the end of the
            // buffer throws NotSupportedException.
            writer = new BinaryWriter(new MemoryStream(message));
            idConverter = new Int32[1];
        }

        /// <summary>
        /// Same as the public constructor but with a chosen payload size, used for non-standard
        /// buffers.
        /// </summary>
        private PageProvider(int size = c_bufferLength)
        {
            message = new byte[c_headerLength + size];
            writer = new BinaryWriter(new MemoryStream(message));
            idConverter = new Int32[1];
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AudioEngine.PageProvider", true);

        /// <summary>
        /// Counts every handout, including freshly built buffers, so FreeDevice can report leaks
        /// and over-returns. Each result already holds the ID and a zero length placeholder, so the
        /// write position is 8.
        /// </summary>
        public static PageProvider ReplaceDeployment(int queryID, int activeFont = c_bufferLength)
        {
            System.Threading.Interlocked.Increment(ref allocatedCount);

            if (activeFont == c_bufferLength)
            {
                // Standard-size requests come only from the shared pool; odd sizes go through the
                // size-sorted list.
                PageProvider txMessage = readyPool.ReduceSelection();
                txMessage.ExtractPackage(queryID);
                // Zero reserves the length field until CloseEmulator fills it in.
                txMessage.ExtractPackage(0);
                return txMessage;
            }
            else
            {
                int requiredSize = c_headerLength + activeFont;

                // Use an existing TxMessage if it is large enough
                foreach (PageProvider stored in smallMessages)
                {
                    // The list is kept in ascending size order, so the first match is the smallest
                    // buffer that fits.
                    if (stored.message.Length >= requiredSize)
                    {
                        // Large enough - reuse it
                        smallMessages.Remove(stored);
                        stored.ExtractPackage(queryID);
                        stored.ExtractPackage(0);
                        return stored;
                    }
                }

                // No existing TxMessage is large enough - request a new one
                PageProvider newMessage = new PageProvider(activeFont);
                newMessage.ExtractPackage(queryID);
                newMessage.ExtractPackage(0);
                return newMessage;
            }
        }

        private const int c_headerLength = 8; // Bytes of header on the start of each message
        private const int c_bufferLength = 8192; // Standard size of message for most use
        private const int c_lengthFieldSize = 4; // Number of bytes used for length field
        private static readonly ResourceListAspectToken<PageProvider> readyPool = new ResourceListAspectToken<PageProvider>();
        private static readonly LinkedList<PageProvider> smallMessages = new LinkedList<PageProvider>();
        private static Int32 allocatedCount = 0;

        private byte[] message; // message[0 ... 7] is space for ID and length.
        private BinaryWriter writer; // Overlay on message to make writing easy
        private Int32[] idConverter; // Array to convert ID to Int32

        /// <summary>
        /// Set by an owner that manages the lifetime itself; FreeDevice then neither recycles nor
        /// uncounts it.
        /// </summary>
        private bool persist = false; // If true, do not recycle this message on Return().

        public bool DeleteToolbox
        {
            get { return persist; }
            set { persist = value; }
        }

        /// <summary>
        /// Return a TxMessage - if it has been created with the Persist parameter true it will not be wiped
        /// </summary>
        public static void FreeDevice(PageProvider queryID)
        {
            // Check if this has been marked as persistent (have its lifetime managed by something else)
            if (queryID.DeleteToolbox == true)
            {
                // A persistent message leaves allocatedCount unchanged, so it keeps counting
                // towards the leak warning.
                return;
            }

            // Check if it should go back in the pool for immediate reuse or in the available messages
            if (queryID.PrintWindow.Length == c_headerLength + c_bufferLength)
            {
                // Large size - add to pool of ready TxMessages
                queryID.Reset();
                readyPool.PublishClient(queryID);
            }
            else
            {
                // Rewinds to 0 so the next handout rewrites the header from the start.
                queryID.Reset();

                // Small size - Find a place in the list where this will fit and add it
                LinkedListNode<PageProvider> node = smallMessages.First;
                while (node != null)
                {
                    // Inserting before the first buffer at least as large keeps the list in
                    // ascending size order, which ReplaceDeployment's first-fit search relies on.
                    if (node.Value.message.Length >= queryID.message.Length)
                    {
                        break;
                    }
                    node = node.Next;
                }

                if (node != null)
                {
                    // Found a place in the list
                    smallMessages.AddBefore(node, queryID);
                }
                else
                {
                    // Doesn't fit anywhere - add to the end
                    smallMessages.AddLast(queryID);
                }
            }

            System.Threading.Interlocked.Decrement(ref allocatedCount);

            // More than 16 outstanding buffers is treated as a sign that some are never returned.
            if (allocatedCount > 16)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "Possible leak of TxMessages, count now {0}. Is someone not calling TxMessage.Return?", allocatedCount);
            }

            if (allocatedCount < 0)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "More TxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
            }
        }

        /// <summary>
        /// Empty current contents of message (reuse buffer)
        /// </summary>
        public void Reset()
        {
            writer.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Get rid of the message.
        /// </summary>
        public void Free()
        {
        }

        public byte[] PrintWindow
        {
            get { return message; }
        }

        public int CloneMenu
        {
            get
            {
                // Reads the first 4 header bytes, which hold the ID written at handout.
                Buffer.BlockCopy(message, 0, idConverter, 0, c_lengthFieldSize);
                return idConverter[0];
            }
        }

        public int SaveContext
        {
            get { return (int)writer.BaseStream.Position; }
        }

        /// <summary>
        /// Go back through the message and update the length field
        /// </summary>
        public void CloseEmulator()
        {
            int pos = (int)writer.BaseStream.Position; // Save current position
            // Excludes the 8 header bytes; for example, a position of 20 gives a length of 12.
            int length = (pos - c_headerLength); // Message length (excluding ID and length fields)

            // The length field sits at bytes 4 to 7, after the 4-byte ID.
            writer.BaseStream.Position = 4;
            writer.Write(length);
            // Restores the position so more values can still be appended after the length is
            // updated.
            writer.BaseStream.Position = pos; // Reset to where it was
        }

        public void DeployAspect(bool queryID)
        {
            writer.Write(queryID);
        }

        public void GenerateReference(byte queryID)
        {
            writer.Write(queryID);
        }

        public void ExtractPackage(int queryID)
        {
            writer.Write(queryID);
        }

        public void CleanDockingPane(ushort queryID)
        {
            writer.Write(queryID);
        }

        public void SplitFunction(ushort[] queryID)
        {
            foreach (ushort value in queryID)
            {
                writer.Write(value);
            }
        }

        public void ResolveFile(uint queryID)
        {
            writer.Write(queryID);
        }

        public void SearchMenu(float queryID)
        {
            writer.Write(queryID);
        }

        public void SplitProject(double queryID)
        {
            writer.Write(queryID);
        }

        /// <summary>
        /// Only the low 8 bits of each char are written, followed by a zero byte as terminator.
        /// </summary>
        public void FreeMenu(string queryID)
        {
            foreach (char c in queryID)
            {
                writer.Write((byte)c);
            }

            writer.Write((byte)0); // Terminate string
        }

        public void DeployReference(byte[] queryID)
        {
            writer.Write(queryID);
        }
        /// <summary>
        /// Writes sessionCache bytes of queryID starting at index activeFont.
        /// </summary>
        public void DeployReference(byte[] queryID, int activeFont, int sessionCache)
        {
            writer.Write(queryID, activeFont, sessionCache);
        }
    }

    public enum IconTree
    {
        queryID = 0,
        activeFont = 1,
        sessionCache = 2,
    }
}
