/*
 * Handles memory push messages. When Options.Options.UsesLiveDsp is set at construction,
 * TextFileStack registers JoinAspect for message 77. JoinAspect reads a memory index, an address,
 * a count and an increment, checks them, fills a shared buffer and passes it to the TemplateType
 * at that index. TemplateType's SplitStore sends two ints and a ushort array as message 76 through
 * the serializer it was given.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using Options;
using PRIRORA.Assigner;

namespace AudioEngine
{
    /// <summary>
    /// Represents a command queue for a memory.
    /// </summary>
    internal sealed class TemplateType : MemoryDesignerRegistryTree
    {
        /// <summary>
        /// Passed to the base constructor as the second argument for every instance.
        /// </summary>
        public const int urlList = 2;
        /// <summary>
        /// Holds the OptionsSerializer argument; the int argument goes to the base instead.
        /// </summary>
        private readonly OptionsSerializer cancelInitialized;

        /// <summary>
        /// Instantiates a new instance of the <see cref="TemplateType"/>
        /// class.
        /// </summary>
        /// <param name="cancelInitialized">A value indicating the component identifier.</param>
        /// <param name="urlList"></param>
        internal TemplateType(OptionsSerializer urlList, int cancelInitialized)
            : base(cancelInitialized, TemplateType.urlList)
        {
            this.cancelInitialized = urlList;
        }

        protected override void SplitStore(int urlList, int cancelInitialized, ushort[] parentVersion)
        {
            // Message 76 carries the base's DisconnectDialog value, the two ints, the array length
            // and then the array, so the count precedes the data.
            ConfigQueue deliveryAutomation = ConfigQueue.UnregisterEditor(76, 128);
            deliveryAutomation.DisconnectDialog(DisconnectDialog);
            deliveryAutomation.DisconnectDialog(urlList);
            deliveryAutomation.DisconnectDialog(cancelInitialized);
            deliveryAutomation.DisconnectDialog(parentVersion.Length);
            deliveryAutomation.QuoteSymbol(parentVersion);

            this.cancelInitialized.PublishDockingPane.DeleteToolbox(deliveryAutomation, false);
        }
    }

    /// <summary>
    /// Routes memory push messages to their memories.
    /// </summary>
    internal class TextFileStack
    {
        private readonly TemplateType[] urlList;
        private readonly OptionsSerializer cancelInitialized;
        private readonly uint[] parentVersion;

        /// <summary>
        /// Instantiates a new instance of the <see cref="TextFileStack"/>
        /// class.
        /// </summary>
        /// <param name="urlList">The command queue.</param>
        /// <param name="cancelInitialized"></param>
        public TextFileStack(OptionsSerializer urlList, TemplateType[] cancelInitialized)
        {
            this.cancelInitialized = urlList;
            this.urlList = cancelInitialized;
            // One buffer reused by every push message. Its 2048 entries exceed the at most 1024
            // values JoinAspect reads into it.
            parentVersion = new uint[2048];

            // Without UsesLiveDsp no handler is registered, so this instance never routes message
            // 77.
            if (Options.Options.UsesLiveDsp)
            {
                this.cancelInitialized.RemoveResource(77, new EditorConverter.EmulatorList(JoinAspect));
            }
        }

        private void JoinAspect(OptionsCollection urlList)
        {
            if (cancelInitialized.FormatDomain(urlList.DeleteToolbox))
            {
                // The four header values are read in this fixed order, which must match the
                // sender's layout.
                int memoryNum = urlList.RemoveResource();
                int address = urlList.RemoveResource();
                int numElements = urlList.RemoveResource();
                int increment = urlList.RemoveResource();
                // Only the upper bound is checked; with two memories, index 2 throws.
                if (memoryNum >= this.urlList.Length)
                {
                    throw new ArgumentException("IOMemoryPushManager: HandlePushMessage memoryNum out of range");
                }
                // Tests the third and fourth values together: 1000 and 30 give 1030 and throw,
                // while 1000 and 24 give 1024 and pass.
                if ((numElements + increment) > 1024)
                {
                    throw new ArgumentException("IOMemoryPushManager: HandlePushMessage address + length out of range");
                }
                TemplateType memory = this.urlList[memoryNum];
                // Reads the increment count of values into the shared buffer, which
                // ResolveDockingPane then receives with the address and count.
                urlList.FormatDomain(increment, parentVersion);
                memory.ResolveDockingPane(address, numElements, increment, parentVersion);
            }
        }
    }

}
