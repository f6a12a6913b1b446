/*
 * Extension helpers that sort and partition sequence numbers and elements for file rotation.
 * CheckMenuItem probes each sequence number of a client by building its path with QuoteReference
 * and calling the supplied reader, then splits the numbers into a readable set and an unreadable
 * set. CopyEmulator pairs sequence numbers, highest first, with elements and keys them in a
 * dictionary. UpdateDisk orders elements by their DeployIcon number, and EditDrive keeps the
 * elements that have a successful-read record and orders them by that record. The small private
 * methods are the LINQ delegates these pipelines use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class AddinDesignerServerLayout
    {
        /// <summary>
        /// Each number's file is read once, during grouping, because ToArray forces the GroupBy.
        /// GroupBy keeps source order inside each group. With numbers 5, 4, 3 where only 4 fails to
        /// read, FirstCortexSequenceNumbers is {5, 3} and LastCortexSequenceNumbers is {4}. A set
        /// with no members comes back as an empty array, never null.
        /// </summary>
        internal static void CheckMenuItem<TCortex>(this DatabaseOptionsServerLayout FirstClient, TraceSource logger, Func<string, TCortex> readCortexFile, out ulong[] FirstCortexSequenceNumbers, out ulong[] LastCortexSequenceNumbers) where TCortex : class
        {
            var FirstClientToSequenceNumberPairsByValidity =
                FirstClient
                .DisconnectAspect
                .GroupBy(FirstSequenceNumber => NavigateDialog(FirstClient.QuoteReference(FirstSequenceNumber), logger, readCortexFile))
                .Select<IGrouping<bool, ulong>, StubServiceServerLayout<bool, ulong[]>>(AttachContext<TCortex>)
                .ToArray();

            var FirstValid =
                FirstClientToSequenceNumberPairsByValidity
                .FirstOrDefault(CloseFunction<TCortex>);

            FirstCortexSequenceNumbers = FirstValid?.sequenceNumbers ?? new ulong[0];

            var LastValid =
                FirstClientToSequenceNumberPairsByValidity
                .FirstOrDefault(ExitPlugin<TCortex>);

            LastCortexSequenceNumbers = LastValid?.sequenceNumbers ?? new ulong[0];
        }

        /// <summary>
        /// A null result and a thrown exception both count as unreadable. Only the exception is
        /// logged, as a warning, and it is not rethrown, so one bad file does not stop the probing
        /// of the rest.
        /// </summary>
        private static bool NavigateDialog<TCortex>(string FirstPath, TraceSource logger, Func<string, TCortex> readCortexFile) where TCortex : class
        {
            try
            {
                return readCortexFile(FirstPath) != null;
            }
            catch(Exception)
            {
                logger.TraceEvent(TraceEventType.Warning, 0, "Failed to read {0}.", FirstPath);
                return false;
            }
        }

        /// <summary>
        /// Numbers are sorted highest first and matched to elements in their given order. Zip stops
        /// at the shorter sequence, so extra numbers or extra elements are dropped: numbers {3, 7,
        /// 5} with elements a, b give {7: a, 5: b}. Each matched element gets PrintStub with its
        /// number before it is stored, and a repeated sequence number makes ToDictionary throw.
        /// </summary>
        internal static Dictionary<ulong, ProcessOptionsServerLayout> CopyEmulator(this IEnumerable<ProcessOptionsServerLayout> FirstClientData, ulong[] FirstCortexSequenceNumbers) => FirstCortexSequenceNumbers.OrderByDescending(BatchBuildIcon).Zip<ulong, ProcessOptionsServerLayout, DirectorySerializerServerLayout<ulong, ProcessOptionsServerLayout>>(FirstClientData, ChangeGroup).ToDictionary<DirectorySerializerServerLayout<ulong, ProcessOptionsServerLayout>, ulong, ProcessOptionsServerLayout>(QuoteAddin, ProcessTextFile);
        /// <summary>
        /// Elements without a DeployIcon value are skipped, and the rest come highest number first,
        /// with ties keeping input order. The query is lazy and runs again each time it is
        /// enumerated.
        /// </summary>
        public static IEnumerable<ProcessOptionsServerLayout> UpdateDisk(this IEnumerable<ProcessOptionsServerLayout> FirstMatchedMessages) => FirstMatchedMessages.Where(DeployAspect).OrderByDescending(DisposeWindow);
        /// <summary>
        /// Each element is paired with what DisableWindow returns for SuccessfulRead on its
        /// DisconnectAspect. Pairs where that is null are dropped, and the rest are ordered by the
        /// record's PrintStub value, lowest first, then unwrapped.
        /// </summary>
        public static IEnumerable<ProcessOptionsServerLayout> EditDrive(this IEnumerable<ProcessOptionsServerLayout> FirstFullData) => FirstFullData.Select(TestClient).Where(RebuildNetwork).OrderBy(ClearFile).Select(DisposeOutline);
        private static StubServiceServerLayout<bool, ulong[]> AttachContext<TCortex>(IGrouping<bool, ulong> FirstClientToSequenceNumbers) where TCortex : class => new StubServiceServerLayout<bool, ulong[]>(FirstClientToSequenceNumbers.Key, FirstClientToSequenceNumbers.ToArray());
        private static bool CloseFunction<TCortex>(StubServiceServerLayout<bool, ulong[]> FirstClientToSequenceNumberPairsByValidity) where TCortex : class => FirstClientToSequenceNumberPairsByValidity.isValid;
        private static bool ExitPlugin<TCortex>(StubServiceServerLayout<bool, ulong[]> FirstClientToSequenceNumberPairsByValidity) where TCortex : class => FirstClientToSequenceNumberPairsByValidity.isValid == false;
        /// <summary>
        /// Identity key, so the sequence numbers themselves decide the descending order.
        /// </summary>
        private static ulong BatchBuildIcon(ulong FirstSequenceNumber) => FirstSequenceNumber;
        private static DirectorySerializerServerLayout<ulong, ProcessOptionsServerLayout> ChangeGroup(ulong SequenceNumber, ProcessOptionsServerLayout Cortex)
        {
            // The out value of PrintStub is discarded; only its effect on the element matters
            // here.
            Cortex.PrintStub(SequenceNumber, out _);
            return new DirectorySerializerServerLayout<ulong, ProcessOptionsServerLayout>(SequenceNumber, Cortex);
        }
        private static ulong QuoteAddin(DirectorySerializerServerLayout<ulong, ProcessOptionsServerLayout> SequenceNumberCortexPair) => SequenceNumberCortexPair.sequenceNumber;
        private static ProcessOptionsServerLayout ProcessTextFile(DirectorySerializerServerLayout<ulong, ProcessOptionsServerLayout> SequenceNumberCortexPair) => SequenceNumberCortexPair.rotatedFileStatus;
        private static bool DeployAspect(ProcessOptionsServerLayout FirstElement) => FirstElement.DeployIcon.HasValue;
        private static ulong DisposeWindow(ProcessOptionsServerLayout FirstElement) => FirstElement.DeployIcon.Value;
        private static bool RemoveResource(ProcessOptionsServerLayout FirstClientElement) => FirstClientElement.DeployIcon.HasValue;
        private static bool FormatDialog(IGrouping<bool, ProcessOptionsServerLayout> FirstClientElements) => FirstClientElements.Key == false;
        private static bool DisconnectEditor(IGrouping<bool, ProcessOptionsServerLayout> FirstClientElements) => FirstClientElements.Key;
        private static bool GenerateOutline(ProcessOptionsServerLayout FirstElement) => FirstElement.QuoteReference;
        private static bool ClearMenu(IGrouping<bool, ProcessOptionsServerLayout> FirstClientElements) => FirstClientElements.Key;
        private static bool SaveMenu(IGrouping<bool, ProcessOptionsServerLayout> FirstClientElements) => FirstClientElements.Key == false;
        private static ulong IncreaseWindow(ProcessOptionsServerLayout FirstClientElement) => FirstClientElement.DeployIcon.Value;
        private static FunctionQueueServerLayout<ClientTreeServerLayout, ProcessOptionsServerLayout> TestClient(ProcessOptionsServerLayout FirstElement) => new FunctionQueueServerLayout<ClientTreeServerLayout, ProcessOptionsServerLayout>(FirstElement.DisconnectAspect.DisableWindow(PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulRead), FirstElement);
        private static bool RebuildNetwork(FunctionQueueServerLayout<ClientTreeServerLayout, ProcessOptionsServerLayout> firstTaggedElement) => firstTaggedElement.readEvent != null;
        private static uint ClearFile(FunctionQueueServerLayout<ClientTreeServerLayout, ProcessOptionsServerLayout> taggedElement) => taggedElement.readEvent.PrintStub;
        private static ProcessOptionsServerLayout DisposeOutline(FunctionQueueServerLayout<ClientTreeServerLayout, ProcessOptionsServerLayout> firstClientElement) => firstClientElement.fs;
    }
}
