/*
 * Tracks and displays the firmware version of the 051 cards on one blacklight port. ActivatorTree
 * owns two ContextEditor instances, one per card position, and forwards each device status and
 * each reset to both. Each ContextEditor registers an update node and a version node for its port
 * and card index. On a device status it picks the firmware file and required version for a single
 * or twin board from QueueTree's static values and compares them with the version the device
 * reports. Only a twin board uses the second position; for a single board that position is
 * cleared.
 */
using System;
using System.IO;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes.IODevice;

namespace AudioEngine
{
    /// <summary>
    /// Holds the code to control updates to the 051 and 051Twin cards on one blacklight port.
    /// 
    /// NOTES
    /// The 051Twin has two 051 cards on one board.
    /// 
    /// </summary>
    class ActivatorTree
    {

        private int blacklightPortIndex;
        internal ContextEditor[] currentKeywords = null;

        public ActivatorTree(int blacklightPortIndex)
        {
            this.BlacklightPortIndex = blacklightPortIndex;
            // Position A is always created alongside position B, so a port always has both display
            // slots even when only a single board is fitted.
            this.currentKeywords = new ContextEditor[] { new ContextEditor(this.BlacklightPortIndex, VectorInvoker.External051CardFirmwareIndex), new ContextEditor(this.BlacklightPortIndex, VectorInvoker.External051CardFirmwareIndexB) };
        } // ActivatorTree

        public int BlacklightPortIndex
        {
            get { return blacklightPortIndex; }
            private set { blacklightPortIndex = value; }
        }

        public void BuildAssistant(BlacklightDeviceStatus blacklightDeviceStatus)
        {
            foreach (ContextEditor activeFirmwareCard in currentKeywords)
            {
                activeFirmwareCard.IncreasePlugin(blacklightDeviceStatus);
            }
        }

        internal void FreeCondition()
        {
            foreach (ContextEditor activeFirmwareCard in currentKeywords)
            {
                activeFirmwareCard.ClosePartition();
            } // foreach
        }

        /// <summary>
        /// The enum values, 1 and 2, are cast to int and used as the card index of the assigner
        /// nodes, so they must stay distinct.
        /// </summary>
        internal enum VectorInvoker 
        {
            External051CardFirmwareIndex = 1,
            External051CardFirmwareIndexB, // Twin
        }

    }

    /// <summary>
    /// Holds the version state of one 051 card.
    /// </summary>
    internal class ContextEditor
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("External051Card");
        private readonly AssistantLoader versionNode;
        private string fullFilePath;
        private uint currentVersion;
        private uint requiredVersion;
        private readonly int blacklightPortIndex;
        private readonly ActivatorTree.VectorInvoker cardIndex;

        public ContextEditor(int blacklightPortIndex, ActivatorTree.VectorInvoker cardIndex)
        {
            this.blacklightPortIndex = blacklightPortIndex;
            this.cardIndex = cardIndex;

            // The update node keeps this card and reads its file path and versions when a request
            // arrives, so those values come from the last device status handled.
            new NodeHelper(this);
            this.versionNode = new AssistantLoader(this);

            // Must follow the version node's creation because the reset writes through it; a new
            // card shows an empty version list until a status arrives.
            this.ClosePartition();
        }

        public string FullFilePath
        {
            get { return this.fullFilePath; }
            private set { this.fullFilePath = value; }
        }

        public uint CurrentVersion
        {
            get { return this.currentVersion; }
            private set { this.currentVersion = value; }
        }

        public uint RequiredVersion
        {
            get { return this.requiredVersion; }
            private set { this.requiredVersion = value; }
        }

        public int BlacklightPortIndex
        {
            get { return this.blacklightPortIndex; }
        }

        public ActivatorTree.VectorInvoker CardIndex
        {
            get { return this.cardIndex; }
        }

        /// <summary>
        /// Required version 0 comes from QueueTree when the version file is off or unreadable. For
        /// example, reported 7 against required 7 shows "Up to date" with update off, and 6 against
        /// 7 enables the update button; a reported 0 still ends as an empty list in the version
        /// node.
        /// </summary>
        public void DeleteStub(string name, uint currentVersion, uint requiredVersion)
        {
            this.CurrentVersion = currentVersion;

            if (requiredVersion == 0)
            {
                this.versionNode.AllocateSymbol(name, this.CurrentVersion, requiredVersion, "Error: Missing update file", false);
            }
            else if (this.CurrentVersion == requiredVersion)
            {
                this.versionNode.AllocateSymbol(name, this.CurrentVersion, requiredVersion, "Up to date", false);
            }
            else
            {
                this.versionNode.AllocateSymbol(name, this.CurrentVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true);
            }
        }

        internal void ClosePartition()
        {
            this.versionNode.ResolveActivator();
        }

        /// <summary>
        /// A null device type and any type other than Unknown, Single or Twin fall through to the
        /// trace and reset at the end.
        /// </summary>
        public void IncreasePlugin(BlacklightDeviceStatus deviceStatus)
        {
            if (deviceStatus.DeviceType.HasValue)
            {
                switch (deviceStatus.DeviceType.Value)
                {
                    case BlacklightDeviceType.Unknown:
                        this.ClosePartition();
                        return;

                    case BlacklightDeviceType.Single:
                        this.FullFilePath = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, QueueTree.FirmwareFolder, QueueTree.FirmwareFileName);
                        this.RequiredVersion = QueueTree.RequiredVersion051;

                        // On a single board only position A carries a card; position B is cleared,
                        // so a row from an earlier twin status is removed.
                        switch (this.CardIndex)
                        {
                            case ActivatorTree.VectorInvoker.External051CardFirmwareIndex:
                                this.DeleteStub(string.Format("BLII/MADI Concentrator 051 Card {0}", this.BlacklightPortIndex), deviceStatus.LowerVer, this.RequiredVersion);
                                return;
                            case ActivatorTree.VectorInvoker.External051CardFirmwareIndexB:
                                this.ClosePartition();
                                return;
                        }
                        return;

                    // Position A is compared using LowerVer and position B using UpperVer, both
                    // against the twin required version, and their names end in a and b.
                    case BlacklightDeviceType.Twin:
                        this.FullFilePath = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, QueueTree.FirmwareTwinFolder, QueueTree.FirmwareFileNameTwin);
                        this.RequiredVersion = QueueTree.RequiredVersion051Twin;

                        switch (this.CardIndex)
                        {
                            case ActivatorTree.VectorInvoker.External051CardFirmwareIndex:
                                this.DeleteStub(string.Format("BLII/MADI Concentrator 051 Card {0}a", this.BlacklightPortIndex), deviceStatus.LowerVer, this.RequiredVersion);
                                return;
                            case ActivatorTree.VectorInvoker.External051CardFirmwareIndexB:
                                this.DeleteStub(string.Format("BLII/MADI Concentrator 051 Card {0}b", this.BlacklightPortIndex), deviceStatus.UpperVer, this.RequiredVersion);
                                return;
                        }
                        return;
                }
            }

            Trace.TraceEvent(TraceEventType.Information, 0, string.Format("SetDeviceType - ResetCurrentVersion as we don't handle {0}", deviceStatus.DeviceType));
            this.ClosePartition();
        }
    }
}
