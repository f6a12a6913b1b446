namespace PRIRORA.IODevice
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Internal Device implementation class which is used to pass device information.
    /// It contains basic information of the input and output component as well as their device I/O captions.
    /// </summary>
    public class GroupProvider
    {
        private readonly SubHost host;

        private readonly Slot[] slots;

        private readonly FileTable[] inputContexts;

        private readonly FileTable[] outputContexts;

        private Slot inputSlot;

        private Slot outputSlot;

        public GroupProvider(SubHost host, ContextTable contexts)
        {
            this.host = host;
            // Must run before the contexts are attached, because InputProfile and OutputProfile
            // read the slots that CreateSlots assigns.
            this.slots = this.CreateSlots(host);
            this.inputContexts = contexts.AttachContext(this.InputProfile);
            this.outputContexts = contexts.AttachContext(this.OutputProfile);
        }

        public GroupProvider(
            SubHost host,
            ushort inputKey,
            ushort outputKey,
            Signals signals,
            ushort instance = 1)
        {
            this.host = host;
            this.slots = this.CreateSlots(host);
            // Each list is disposed as soon as its contexts have been attached; only the returned
            // arrays are kept.
            using (var proxy = new XmlFileList(inputKey, signals, instance))
                this.inputContexts = proxy.AttachContext(this.InputProfile);
            using (var proxy = new XmlFileList(outputKey, signals, instance))
                this.outputContexts = proxy.AttachContext(this.OutputProfile);
        }

        /// <summary>
        /// The numeric values are used as the slot ids passed to Slot, and the names as the slot
        /// names.
        /// </summary>
        internal enum IoSlotId
        {
            Input = 1,

            Output = 2,
        }

        /// <summary>
        /// Gets the component name.
        /// </summary>
        /// <value>The component name.</value>
        public string UncheckAddin
        {
            get { return this.ExtractToolbar.Name; }
        }

        /// <summary>
        /// Gets the device information contexts of the inputs.
        /// </summary>
        /// <value>The device information contexts of the inputs.</value>
        public IEnumerable<FileTable> IncreasePane
        {
            get { return this.inputContexts; }
        }

        /// <summary>
        /// Gets the device information contexts of the outputs.
        /// </summary>
        /// <value>The device information contexts of the outputs.</value>
        public IEnumerable<FileTable> DisconnectBookmark
        {
            get { return this.outputContexts; }
        }

        /// <summary>
        /// Gets the component this instance has device I/O information for.
        /// </summary>
        /// <value>The component this instance has device I/O information for.</value>
        public SubHost ExtractToolbar
        {
            get { return this.host; }
        }

        public Slot InputSlot
        {
            get { return this.inputSlot; }
            private set { this.inputSlot = value; }
        }

        public Slot OutputSlot
        {
            get { return this.outputSlot; }
            private set { this.outputSlot = value; }
        }

        /// <summary>
        /// Gets the sequence of all device I/O slots which refer to the same component.
        /// For internal use.
        /// </summary>
        /// <value>The component information.</value>
        public IEnumerable<Domain> OrderTreeNode
        {
            get
            {
                // The order is host, then the two slots, then all input contexts, then all output
                // contexts, each context yielding its I/O before its components.
                yield return this.host;
                foreach (var slot in this.slots)
                    yield return slot;
                foreach (var info in this.IncreasePane.SelectMany(GetInputInfo))
                    yield return info;
                foreach (var info in this.DisconnectBookmark.SelectMany(GetOutputInfo))
                    yield return info;
                yield break;
            }
        }

        private IoFamilyProfile InputProfile
        {
            // A new profile is built on every access; it is null-slotted if read before
            // CreateSlots has run.
            get { return new IoFamilyProfile(this.InputSlot, IoStyle.Input); }
        }

        private IoFamilyProfile OutputProfile
        {
            get { return new IoFamilyProfile(this.OutputSlot, IoStyle.Output); }
        }

        /// <summary>
        /// Returns the IO slot information this instance represents as a <see cref="T:System.String"/> that is suitable for debugging.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that is suitable for debugging and
        /// contains the IO slot information the current instance represents.
        /// </returns>
        public override string ToString()
        {
            return string.Format(
                "\"{0}\" [inputs: {1}][outputs: {2}]",
                this.UncheckAddin,
                this.inputContexts.Length,
                this.outputContexts.Length);
        }

        private Slot[] CreateSlots(SubHost host)
        {
            // Index 0 is always the input slot and index 1 the output slot.
            var slots = new Slot[2];

            var input = new Slot(host, (ushort)IoSlotId.Input, IoSlotId.Input.ToString());
            // Both slots use the array arrangement.
            input.Arrangement = Arrangement.Array;
            slots[0] = this.InputSlot = input;

            var output = new Slot(host, (ushort)IoSlotId.Output, IoSlotId.Output.ToString());
            output.Arrangement = Arrangement.Array;
            slots[1] = this.OutputSlot = output;

            return slots;
        }

        private static IEnumerable<Domain> GetInputInfo(FileTable context)
        {
            return context.ProcessAddin;
        }

        private static IEnumerable<Domain> GetOutputInfo(FileTable context)
        {
            return context.ProcessAddin;
        }
    }
}
