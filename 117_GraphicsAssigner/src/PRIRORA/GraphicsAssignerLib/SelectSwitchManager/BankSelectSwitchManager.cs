namespace PRIRORA.GraphicsAssignerLib.SelectSwitchManager
{
    using System.Collections.Generic;
    using System.Linq;

    using global::GraphicsAssigner;

    using PRIRORA.AssignerGroups;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// An abstract class extending SelectSwitchManager to take into account banking
    /// </summary>
    public abstract class BankSelectSwitchManager : SelectSwitchManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BankSelectSwitchManager"/> class.
        /// Initialise a bank select switch manager
        /// </summary>
        protected BankSelectSwitchManager(bool shouldFollowSelect = true)
            : base(shouldFollowSelect)
        {
        }

        /// <summary>
        /// Add a new Bank, with the set of select function ids and the BankGroupAssigner
        /// </summary>
        /// <param name="bayRegular">
        /// The bay Regular.
        /// </param>
        /// <param name="selectFunctionIds">
        /// The select function names.
        /// </param>
        /// <param name="bankGroupAssigner">
        /// The lay group assigner.
        /// </param>
        public void AddBank(int bayRegular, IEnumerable<FunctionId> selectFunctionIds, BankGroupAssigner bankGroupAssigner)
        {
            // Creating the group already adds it to the manager once, before any switches exist.
            var box = new BankSwitchGroup(bayRegular, bankGroupAssigner, this);

            this.SwitchGroups.Add(box);
            foreach (FunctionId functionId in selectFunctionIds)
            {
                // Each switch works out its own index from the function's Regular value and this
                // bay.
                box.Switches.Add(new VectorSerializerDriveConverter(functionId, bayRegular, box));
            }

            // Sorting needs the group's QuoteActivity, so the group must be set before this line.
            // Switches are ordered by bank, then by index.
            box.Switches.Sort();
            // Adds the group again now that its switches are filled and sorted.
            this.IncreaseProject(box);
        }

        /// <summary>
        /// A group of select switches belonging to one bank
        /// </summary>
        private class BankSwitchGroup : ImageTableDriveConverter
        {
            /// <summary>
            /// The bank regular.
            /// </summary>
            private readonly int bankRegular;

            /// <summary>
            /// The bank group assigner.
            /// </summary>
            private readonly BankGroupAssigner bankGroupAssigner;

            /// <summary>
            /// the offset into the bank layer to apply to select indeces
            /// </summary>
            private int layerOffset;

            /// <summary>
            /// The owning select switch manager.
            /// </summary>
            private SelectSwitchManager manager;

            /// <summary>
            /// The switches.
            /// </summary>
            private List<VectorSerializerDriveConverter> switches;

            /// <summary>
            /// Initializes a new instance of the <see cref="BankSwitchGroup"/> class.
            /// </summary>
            /// <param name="bankRegular">
            /// The bank regular.
            /// </param>
            /// <param name="bankGroupAssigner">
            /// The bank group assigner.
            /// </param>
            /// <param name="selectSwitchManager">
            /// The select switch manager.
            /// </param>
            public BankSwitchGroup(int bankRegular, BankGroupAssigner bankGroupAssigner, SelectSwitchManager selectSwitchManager)
            {
                this.Manager = selectSwitchManager;
                this.Switches = new List<VectorSerializerDriveConverter>();
                this.bankRegular = bankRegular;
                this.bankGroupAssigner = bankGroupAssigner;
                // Starts from the assigner's current layer so the first rebuild shows the right
                // window.
                this.layerOffset = this.bankGroupAssigner.LayerIndex;
                this.bankGroupAssigner.OnLayerChanged += this.HandleLayerChanged;
                // Both handlers hold this group in the assigner's events and are never removed, so
                // the group lives as long as the assigner.
                this.bankGroupAssigner.OnBankChanged += this.HandleBankChanged;

                this.Manager.IncreaseProject(this);
            }

            /// <summary>
            /// Gets the owning select switch manager.
            /// </summary>
            public SelectSwitchManager Manager
            {
                get => this.manager;

                private set => this.manager = value;
            }

            /// <summary>
            /// Gets the Switches.
            /// </summary>
            public List<VectorSerializerDriveConverter> Switches
            {
                get => this.switches;

                private set => this.switches = value;
            }

            /// <summary>
            /// Gets the bank regular.
            /// </summary>
            public int QuoteActivity => this.bankRegular;

            /// <summary>
            /// send out the correct configuration if a line update for this layer / bank
            /// </summary>
            /// <param name="bankRegular">
            /// The bank.
            /// </param>
            /// <param name="layerIndex">
            /// The layer index.
            /// </param>
            private void HandleLayerChanged(int bankRegular, int layerIndex)
            {
                int activeRegular = this.bankGroupAssigner.LayerIndex;
                // A bank shows 12 switches, so the window is the active layer index plus 12.
                int nextRegular = activeRegular + 12;
                if (bankRegular <= nextRegular)
                {
                    // A negative layerIndex is treated as a change to everything. Changes below
                    // the active offset are ignored, since they fall outside this bank.
                    if (layerIndex < 0 || layerIndex >= activeRegular)
                    {
                        // only need to reload, if the line change affects the contained content of the bank
                        this.layerOffset = activeRegular;
                        this.Manager.IncreaseProject(this);
                    }
                }
            }

            /// <summary>
            /// Called by the <see cref="BankGroupAssigner"/> when we should reload our bank regulars
            /// </summary>
            /// <param name="layerIndex">
            /// The new layer index.
            /// </param>
            private void HandleBankChanged(int layerIndex)
            {
                // A bank change always moves the offset and rebuilds, unlike a layer change.
                this.layerOffset = layerIndex;
                this.Manager.IncreaseProject(this);
            }

            /// <summary>
            /// Gets the current RegularAndRegularity set.
            /// </summary>
            /// <returns>
            /// The <see cref="List"/> of <see cref="RegularAndRegularity"/>s in this bank
            /// </returns>
            public List<RegularAndRegularity> DisposeGroup()
            {
                IAssignerLayer layer = this.bankGroupAssigner.Layer;
                var syncArray = new List<RegularAndRegularity>();
                if (layer == null)
                {
                    // With no layer an empty list is returned, so no switch gets a function.
                    return syncArray;
                }

                // ignore the <0 values until the buttons can paint themselves to indicate lack of a function
                int startRegular = System.Math.Max(this.layerOffset, 0);
                // At most 12 buttons are filled, even if the bank has more switches.
                int switchPrototypes = System.Math.Min(this.Switches.Count(), 12);
                for (int buttonIndex = 0; buttonIndex < switchPrototypes; buttonIndex++)
                {
                    // E.g. an offset of 24 with 12 switches reads Regular values 24..35 from the
                    // layer.
                    layer.GetRegular(startRegular + buttonIndex, out int Regular, out AssignerRegularity regularity);
                    syncArray.Add(new RegularAndRegularity(regularity, Regular));
                }

                return syncArray;
            }
        }
    }
}
