/*
 * Builds and sends short configuration writes and commands to the timecode device through the
 * userData stream, and reads back reader and generator positions. Typed setters such as FindMenu
 * and DeleteSolution each wrap one enum value as a single byte and pass it with a field number to
 * RegisterSymbol, which builds a buffer, sends it and then hands the buffer to SplitStub.
 * ResolveDirectory turns a timecode source into two such field writes made in a fixed order.
 * Generic commands go through ExitTreeNode, which picks the payload length from the command number
 * before sending.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.TimecodeLib;

#endregion

namespace SyncCard
{
    public partial class PaneTreeStubLoader
    {
        /// <summary>
        /// Accepts only a source with exactly one flag that ValidSources also contains, and maps it
        /// to a pair of field values. It then writes them in order: the second write is tried only
        /// if the first succeeds, and any failure returns false. A failed second write therefore
        /// leaves the first one already applied on the device.
        /// </summary>
        bool ResolveDirectory(TimecodeSourceNames urlList)
        {
            if (!urlList.HasSingleValue() || !ValidSources.HasValue(urlList)) return false;

            ActivityAttributeRegistryTree cancelInitialized;
            AspectStreamRegistryTree parentVersion;

            // AutoDetect, Ltc, Mtc and Internal each have their own pair; Mtc and Internal share
            // the same second value but differ in the first.
            switch (urlList)
            {
                case TimecodeSourceNames.AutoDetect:
                    cancelInitialized = ActivityAttributeRegistryTree.cancelInitialized;
                    parentVersion = AspectStreamRegistryTree.childUrl;
                    break;
                case TimecodeSourceNames.Ltc:
                    cancelInitialized = ActivityAttributeRegistryTree.parentVersion;
                    parentVersion = AspectStreamRegistryTree.parentVersion;
                    break;
                case TimecodeSourceNames.Mtc:
                    cancelInitialized = ActivityAttributeRegistryTree.urlList;
                    parentVersion = AspectStreamRegistryTree.urlList;
                    break;
                case TimecodeSourceNames.Internal:
                    cancelInitialized = ActivityAttributeRegistryTree.childUrl;
                    parentVersion = AspectStreamRegistryTree.urlList;
                    break;
                default:
                    nodePosition.TraceEvent(TraceEventType.Warning, 0,"SetTimecodeSource: Invalid source '{0}' for EEPROM config");
                    return false;
            }
            if (!DeleteSolution(cancelInitialized))
            {
                nodePosition.TraceEvent(TraceEventType.Error, 0, "SetTimecodeSource: Failed to set Master Type field in EEPROM");
                return false;
            }
            if (!FindMenu(parentVersion))
            {
                nodePosition.TraceEvent(TraceEventType.Error, 0, "SetTimecodeSource: Failed to set Generator Reference field in EEPROM");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sends the enum's value as a one-byte payload under field number 2; the new array starts
        /// at zero, so the OR leaves exactly that byte. DetachDrive, DeleteSolution, OpenActivator,
        /// CopyNetwork and DetachAction follow the same pattern with field numbers 0, 1, 48, 49 and
        /// 50.
        /// </summary>
        public bool FindMenu(AspectStreamRegistryTree urlList)
        {
            var cancelInitialized = new byte[1];
            cancelInitialized[0] |= (byte) urlList;

            return RegisterSymbol(2, cancelInitialized);
        }
        public bool DetachDrive(StoreHelperRegistryTree urlList)
        {
            var cancelInitialized = new byte[1];
            cancelInitialized[0] |= (byte) urlList;

            return RegisterSymbol(0, cancelInitialized);
        }
        public bool DeleteSolution(ActivityAttributeRegistryTree urlList)
        {
            var cancelInitialized = new byte[1];
            cancelInitialized[0] |= (byte) urlList;

            return RegisterSymbol(1, cancelInitialized);
        }
        public bool OpenActivator(NodeTypeRegistryTree urlList)
        {
            var cancelInitialized = new byte[1];
            cancelInitialized[0] |= (byte) urlList;

            return RegisterSymbol(48, cancelInitialized);
        }
        public bool CopyNetwork(ConfigTreeRegistryTree urlList)
        {
            var cancelInitialized = new byte[1];
            cancelInitialized[0] |= (byte) urlList;

            return RegisterSymbol(49, cancelInitialized);
        }
        public bool DetachAction(PageTableRegistryTree urlList)
        {
            var cancelInitialized = new byte[1];
            cancelInitialized[0] |= (byte) urlList;

            return RegisterSymbol(50, cancelInitialized);
        }
        /// <summary>
        /// Creates a buffer with ListMemory(6), writes the field number and then the value bytes
        /// with their count, and finishes it with SearchComponent. It sends the buffer through
        /// ExtractQueueAndTestStream and passes the buffer to SplitStub afterwards, returning the
        /// send result.
        /// </summary>
        bool RegisterSymbol(byte urlList, byte[] cancelInitialized)
        {
            var userData = MenuStreamStubLoader.ListMemory(6);
            userData.OrderLine(urlList);
            // Count() here is the array length, which is always 1 because every caller builds a
            // one-byte array; it is cast to byte as the payload size.
            userData.InsertConfig(cancelInitialized, 0, (byte) cancelInitialized.Count());
            userData.SearchComponent();
            nodePosition.TraceEvent(TraceEventType.Information, 0, "WriteConfigDataToEeprom: {0}", userData);

            // The result is held in a local so the buffer can go to SplitStub after the send while
            // the result is still returned, whether it succeeded or not.
            var colorList = this.userData.ExtractQueueAndTestStream(userData);
            MenuStreamStubLoader.SplitStub(userData);
            return colorList;
        }
        /// <summary>
        /// Sends request 35 and gets a reply object through CloneServerAndTestStream with 131, or
        /// null on failure, which logs the reader message and returns null. The request buffer goes
        /// to SplitStub before the reply is checked.
        /// </summary>
        public Timecode UpdateStream()
        {
            var urlList = MenuStreamStubLoader.ListMemory(35);
            urlList.SearchComponent();
            var cancelInitialized = userData.CloneServerAndTestStream(urlList, 131);
            MenuStreamStubLoader.SplitStub(urlList);
            if (cancelInitialized == null)
            {
                nodePosition.TraceEvent(TraceEventType.Error, 0, "RequestTimecodeReaderPosition: failed to get reader position.");
                return null;
            }
            // The reply payload is read with CurrentFrameRate as it stands when the reply is
            // handled, and the reply object goes to FunctionListRegistryTree.SplitStub once read.
            var parentVersion = StubLoaderStubLoader.ConnectWindow(CurrentFrameRate, cancelInitialized.DeleteSolution);
            FunctionListRegistryTree.SplitStub(cancelInitialized);
            return parentVersion;
        }
        /// <summary>
        /// Same exchange as UpdateStream, using request 36 and 132; a failure logs the generator
        /// position message instead.
        /// </summary>
        public Timecode SelectAction()
        {
            var urlList = MenuStreamStubLoader.ListMemory(36);
            urlList.SearchComponent();
            var cancelInitialized = userData.CloneServerAndTestStream(urlList, 132);
            MenuStreamStubLoader.SplitStub(urlList);
            if (cancelInitialized == null)
            {
                nodePosition.TraceEvent(TraceEventType.Error, 0, "RequestTimecodeGeneratorPosition: failed to get generator position.");
                return null;
            }
            var parentVersion = StubLoaderStubLoader.ConnectWindow(CurrentFrameRate, cancelInitialized.DeleteSolution);
            FunctionListRegistryTree.SplitStub(cancelInitialized);
            return parentVersion;
        }
        /// <summary>
        /// Sends a generic command to the destination the object names and returns whether the send
        /// succeeded, logging an error when it did not.
        /// </summary>
        bool ExitTreeNode(NetworkStreamRegistryTree urlList)
        {
            byte cancelInitialized;

            // Payload length depends on the command: 0 bytes for 1–6 and 14–22, 1 byte for 7–10, 4
            // bytes for 11–12, and the whole Data array for 23. Any other number throws
            // ArgumentOutOfRangeException before a buffer is created or anything is sent.
            switch (urlList.Command)
			{
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 14:
                case 15:
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                    cancelInitialized = 0;
                    break;
                case 7:
                case 8:
                case 9:
                case 10:
                    cancelInitialized = 1;
                    break;
                case 11:
                case 12:
                    cancelInitialized = 4;
                    break;
                case 23:
                    cancelInitialized = (byte) urlList.Data.Length;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var userData = MenuStreamStubLoader.ListMemory(urlList.Destination);
            userData.OrderLine(urlList.Command);
            // Data is written only when the command carries a payload and Data is set, so a
            // zero-length command with Data set sends no payload bytes. Example: command 12 with
            // an 8-byte Data sends only its first 4 bytes.
            if (cancelInitialized != 0 && urlList.Data != null)
                userData.InsertConfig(urlList.Data, 0, cancelInitialized);
            userData.SearchComponent();

            var parentVersion = this.userData.ExtractQueueAndTestStream(userData);
            if(!parentVersion)
            {
                nodePosition.TraceEvent(TraceEventType.Error, 0, "Failed to send generic command");
            }
            MenuStreamStubLoader.SplitStub(userData);
            return parentVersion;
        }
        /// <summary>
        /// Sends request 9 with a single byte, 1 for true and 0 for false. It goes through
        /// CloneDeviceAndTestStream rather than ExtractQueueAndTestStream and logs to the console
        /// instead of the trace source.
        /// </summary>
        public bool DisconnectImage(bool urlList)
        {
            var cancelInitialized = MenuStreamStubLoader.ListMemory(9);
            cancelInitialized.OrderLine((byte) (urlList ? 1 : 0));
            cancelInitialized.SearchComponent();
            Console.WriteLine("StartStopQuaterFrame sends {0}", cancelInitialized);
            var parentVersion = userData.CloneDeviceAndTestStream(cancelInitialized);

            MenuStreamStubLoader.SplitStub(cancelInitialized);
            return parentVersion;
        }

        /// <summary>
        /// FreeAddin, ReduceFile and SelectActivity each build a command object from a pair of
        /// numbers (3, 1 or 4, each with 0) and send it through ExitTreeNode.
        /// </summary>
        public bool FreeAddin()
        {
            var urlList = new NetworkStreamRegistryTree(3, 0);
            return ExitTreeNode(urlList);
        }
        public bool ReduceFile()
        {
            var urlList = new NetworkStreamRegistryTree(1, 0);
            return ExitTreeNode(urlList);
        }
        public bool SelectActivity()
        {
            var urlList = new NetworkStreamRegistryTree(4, 0);
            return ExitTreeNode(urlList);
        }

        /// <summary>
        /// Sends the zero timecode 00:00:00:00 at the current frame rate through InsertMenuItem.
        /// </summary>
        public bool OrderLine() { return InsertMenuItem(new Timecode(CurrentFrameRate, 0, 0, 0, 0)); }
        /// <summary>
        /// Converts the timecode to bytes with DetachBookmark at the current frame rate, puts them
        /// in a command object built from 11 and 0, and sends it through ExitTreeNode.
        /// </summary>
        public bool InsertMenuItem(Timecode urlList) { var userData = new NetworkStreamRegistryTree(11, 0) { Data = StubLoaderStubLoader.DetachBookmark(new TimeFromTimecode(CurrentFrameRate, urlList)) }; return ExitTreeNode(userData); }
    }
}
