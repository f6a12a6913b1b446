/*
 * Builds flat, index-addressable tables of the memory entries of every ADC and every DAC across
 * all IO cards hosted by a partition. The constructor first hands each card the same two FileTable
 * enumerators, so the cards draw from them in the order HostedIOCards yields them. Only after that
 * does it collect each converter's NameInMemory, card by card, into two arrays. AttachAssistant
 * reads the ADC array and DisconnectServer reads the DAC array, and both return null for an index
 * past the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IOCard
{
    public sealed class DirectoryInfo
    {
        private readonly IconContext[] childHandler;
        private readonly IconContext[] sessionPosition;
        /// <summary>
        /// These selector delegates are created on first use and reused by every later
        /// construction.
        /// </summary>
        private static Func<DeploymentLoader, IEnumerable<IconContext>> idInstance;
        private static Func<DeploymentLoader, IEnumerable<IconContext>> userDataAvailable;
        private static Func<ServerList, IconContext> containerInstance;
        private static Func<ToolboxOptions, IconContext> nameHandle;

        public DirectoryInfo(PartitionType childHandler, IEnumerator<FileTable> sessionPosition, IEnumerator<FileTable> idInstance)
        {
            // Both enumerators are shared across cards, so each card continues where the previous
            // one stopped.
            foreach (var zNode in childHandler.HostedIOCards)
            {
                zNode.ToggleStub(sessionPosition);
                zNode.DisconnectOptions(idInstance);
            }
            // Card order is kept: the first card's ADC entries come first, then the next card's,
            // and so on.
            this.childHandler =
                childHandler.HostedIOCards.SelectMany(DirectoryInfo.idInstance ?? (DirectoryInfo.idInstance = AttachContext))
                    .ToArray();
            this.sessionPosition =
                childHandler.HostedIOCards.SelectMany(userDataAvailable ?? (userDataAvailable = CloseConfig))
                    .ToArray();
        }

        public IconContext AttachAssistant(uint childHandler)
        {
            // Example: with 8 ADC entries, index 7 returns the last one and 8 returns null. The
            // index is a uint, so it cannot be negative.
            if (this.childHandler.Length <= childHandler)
                return null;

            return this.childHandler[childHandler];
        }

        public IconContext DisconnectServer(uint childHandler)
        {
            if (sessionPosition.Length <= childHandler)
                return null;

            return sessionPosition[childHandler];
        }

        private static IEnumerable<IconContext> AttachContext(DeploymentLoader childHandler)
        {
            return childHandler.Adcs.Select(containerInstance ?? (containerInstance = DisableNode));
        }

        private static IEnumerable<IconContext> CloseConfig(DeploymentLoader childHandler)
        {
            return childHandler.Dacs.Select(nameHandle ?? (nameHandle = ChangeMethod));
        }

        private static IconContext DisableNode(ServerList childHandler)
        {
            return childHandler.NameInMemory;
        }

        private static IconContext ChangeMethod(ToolboxOptions childHandler)
        {
            return childHandler.NameInMemory;
        }
    }
}
