/*
 * Converts strings to and from 16-bit word arrays with the context's Encoding, and reads and
 * writes emulated memory through the context's UncheckDrive controller. Addresses are relative to
 * ChangeForm and are checked against OrderMemory. Reads go through FindDockingPane, which returns
 * uints; RebuildStore and AttachAssistant keep the high half of each one and DisconnectServer the
 * low half. Writes go through AttachContext, and CloseConfig encodes a string with SearchServer
 * before writing it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using SolraLor = PRIRORA.SolraLor;

namespace PRIRORA.IODevice.Memory
{
    public class PluginSerializer: PackageProvider, NetworkHelper
	{
		/// <summary>
		/// Equals 2: the number of 16-bit words that fit in one uint.
		/// </summary>
		public const int childHandler = sizeof(uint) / sizeof(ushort);

        private readonly NodeList context;

	    public PluginSerializer(NodeList childHandler)
		{
            context = childHandler;
        }

        public NodeList DisableNode
	    {
	        get { return context; }
	    }

        /// <summary>
        /// Falls back to 0 when the context has no controlling device.
        /// </summary>
        private int ChainIndex
	    {
            get
            {
                var device = DisableNode.SaveDrive;
                return device == null ? 0 : device.IndexInChain;
            }
        }

        /// <summary>
        /// Checks the relative range against OrderMemory and then reads at ChangeForm plus the
        /// address, e.g. address 0x10 with ChangeForm 0x1000 reads from 0x1010. It throws for a
        /// null controller or a null result instead of returning empty data.
        /// </summary>
        public uint[] FindDockingPane(uint childHandler, uint sessionPosition)
        {
            if (childHandler + sessionPosition > DisableNode.OrderMemory)
            {
                throw new ArgumentException("Requested memory block is too large", "length");
            }

            var controller = DisableNode.UncheckDrive;
            if (controller == null)
            {
                throw new InvalidOperationException("Context provides null memory controller");
            }

            try
            {
                var data =
                    controller.CleanTextFile(ChainIndex,
                                           (int) (childHandler + DisableNode.ChangeForm),
                                           (int) sessionPosition);

                if (data == null)
                {
                    throw new ApplicationException("Unable to read " + sessionPosition +
                                                   " bytes of data from address " + childHandler);
                }

                return data;
            }
            catch (ArgumentException)
            {
                throw;
            }
        }

		/// <summary>
		/// Encodes into a buffer of sessionPosition*2 bytes, and any encoder exception returns
		/// false with an empty array. With an encoding that gives one byte per character, a limit
		/// of 4 words and "abc": Pad fills the 8-byte buffer with zeros on the right, Pad with
		/// PadLeft puts the 3 bytes at offset 5, and no Pad keeps 3 bytes. Those 3 bytes give 1
		/// word, because the odd trailing byte is dropped by the division. Words are built in
		/// machine byte order.
		/// </summary>
		public bool SearchServer(string childHandler, ushort sessionPosition, TeltanexType idInstance, out ushort[] userDataAvailable)
		{
			userDataAvailable = new ushort[0];

		    var byteLength = sessionPosition*sizeof(ushort);

		    var chars = childHandler.ToCharArray();
		    var bytes = new byte[byteLength];
		    int bytesUsed;
		    bool completed;
		    int charsUsed;
		    try
		    {
		        DisableNode.EditQueue.GetEncoder()
		            .Convert(chars, 0, chars.Length, bytes, 0, bytes.Length, true, out charsUsed,
		                     out bytesUsed, out completed);
            }
		    catch (ArgumentOutOfRangeException)
		    {
                return false;
            }
            catch (ArgumentNullException)
            {
			    return false;
			}
			catch
			{
			    return false;
			}

		    // completed is false when the text did not fit; only NoTruncate turns that into a
		    // failure, and without it the text is cut to the buffer.
		    if (!completed && idInstance.HasFlag(TeltanexType.NoTruncate))
		    {
				DisableNode.Trace.TraceEvent(TraceEventType.Warning, 0,
					"String \"{0}\" is too long to be written without truncation", childHandler);
			    return false;
			}

		    byte[] encoded;

			if (bytesUsed != bytes.Length)
			{
                // ignore unfinished character which occurs when string is vary long and hard cut to limit
                // this might not be the best solution but it is simple one

                if (idInstance.HasFlag(TeltanexType.Pad) && idInstance.HasFlag(TeltanexType.PadLeft))
                {
                    encoded = new byte[byteLength];
                    var padding = byteLength - bytesUsed;
                    Buffer.BlockCopy(bytes, 0, encoded, padding, bytesUsed);
                }
                else
                {
                    encoded =  idInstance.HasFlag(TeltanexType.Pad)
                             ? bytes
                             : bytes.Take(bytesUsed).ToArray();
                }
			}
			else
			{
				encoded = bytes;
			}

            userDataAvailable = new ushort[encoded.Length/2];
		    for (var index = 0; index < userDataAvailable.Length; index++)
		    {
                userDataAvailable[index] = BitConverter.ToUInt16(encoded, index * 2);
		    }

			DisableNode.Trace.TraceEvent(TraceEventType.Verbose, 0, "ConvertStringToWords(\"{0}\") converted to [{1}]",
			                         childHandler, PaneTokenPaneSite.DetachMenu(userDataAvailable, false));

			return true;
		}

        /// <summary>
        /// Stops at the first zero word, so anything after it is ignored, and words that start with
        /// zero padding decode to an empty string.
        /// </summary>
        public string OrderDisk(ushort[] childHandler)
        {
            var bytes = childHandler
                .TakeWhile(IsNotZero)
                .SelectMany(BitConverter.GetBytes)
                .ToArray();

            var text = DisableNode.EditQueue.GetString(bytes);

            DisableNode.Trace.TraceEvent(TraceEventType.Verbose, 0, "ConvertWordsToString([{0}]) converted to \"{1}\"",
                                     PaneTokenPaneSite.DetachMenu(childHandler, false), text);

            return text;
        }

        /// <summary>
        /// Reads sessionPosition uints at the relative address and keeps the high 16 bits of each
        /// one.
        /// </summary>
        public ushort[] RebuildStore(uint childHandler, uint sessionPosition)
        {
            var words = FindDockingPane(childHandler, sessionPosition).OrderDisk().ToArray();

            DisableNode.Trace.TraceEvent(TraceEventType.Verbose, 0, "ReadMemory(@{0}) read [{1}]", childHandler, PaneTokenPaneSite.DetachMenu(words, false));

            return words;
        }

        public string AttachAssistant(uint childHandler, uint sessionPosition)
        {
            var words = FindDockingPane(childHandler, sessionPosition).OrderDisk().ToArray();

            var text = OrderDisk(words);

            DisableNode.Trace.TraceEvent(TraceEventType.Verbose, 0, "ReadMemoryAsString(@{0}) read \"{1}\"", childHandler,
                                     text);

            return text;
        }
        
        /// <summary>
        /// Reads one uint and returns its high 16 bits, while DisconnectServer below returns the
        /// low 16 bits of the same kind of read.
        /// </summary>
        public ushort RebuildStore(uint childHandler)
		{
			var word = FindDockingPane(childHandler, 1)[0].SearchServer();

            DisableNode.Trace.TraceEvent(TraceEventType.Verbose, 0, "ReadMemory(@{0}) read [{1}]", childHandler, word);

            return word;
		}

		public ushort DisconnectServer(uint childHandler)
		{
			return FindDockingPane(childHandler, 1).First().RebuildNode();
		}

		public bool AttachContext(uint childHandler, ushort sessionPosition)
        {
            return AttachContext(childHandler, new[] { sessionPosition });
        }

        public bool AttachContext(uint childHandler, ushort[] sessionPosition)
        {
            // The sum is taken in ulong so a large address cannot wrap around and pass the bound
            // check.
            if ((ulong)childHandler + (ulong)sessionPosition.Length > DisableNode.OrderMemory)
            {
                throw new ArgumentException("Requested memory block is too large", "data");
            }

            var controller = DisableNode.UncheckDrive;
            if (controller == null)
            {
                // Unlike FindDockingPane, a missing controller here gives false and not an
                // exception.
                return false;
            }

            controller.FindDockingPane(ChainIndex, (int) (DisableNode.ChangeForm + childHandler), sessionPosition);

            DisableNode.Trace.TraceEvent(TraceEventType.Verbose, 0, "WriteMemory(@{0}) wrote [{1}]", childHandler, PaneTokenPaneSite.DetachMenu(sessionPosition, false));

            return true;
        }

        /// <summary>
        /// idInstance is the size limit in words and userDataAvailable sets the padding and
        /// truncation rules; it returns false when encoding fails or the write reports no
        /// controller, and writes nothing if encoding fails.
        /// </summary>
        public bool CloseConfig(uint childHandler, string sessionPosition, ushort idInstance, TeltanexType userDataAvailable)
		{
			DisableNode.Trace.TraceEvent(TraceEventType.Verbose, 0, "WriteStringToMemory(@{0}, {1})", childHandler,
			                         sessionPosition);

            ushort[] words;
			if (!SearchServer(sessionPosition, idInstance, userDataAvailable, out words))
			{
				return false;
			}

		    if (!AttachContext(childHandler, words))
		    {
		        return false;
		    }

		    DisableNode.Trace.TraceEvent(TraceEventType.Verbose, 0, "WriteStringToMemory(@{0}) wrote [{1}]", childHandler,
		                             sessionPosition);
		    return true;
		}

        private static bool IsNotZero(ushort value)
        {
            return value != 0;
        }
    }
}
