using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Two implementation are possible for a SoloBus:
    /// 1) update the output select based on the solo output select that is active when the
    ///    solo-on happens. If that select changes (because we select a different bus via
    ///    SER) while the bus is soloed in this mode, the new status is not reflected until
    ///    the solo bus is cancelled and soloed again.
    /// 2) when there is no solo output select active when we solo on, the selection is cleared.
    ///    The output select remains synchronised to the bus selected by the SER (unless the
    ///    user choses another one via the output select FSM) and the full solo-in-place function
    ///    is implemented.
    /// </summary>
    internal class ComponentSet : PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock
    {
        /// <summary>
        /// Solo buttons registered through ResolveVector. Duplicates are not filtered.
        /// </summary>
        private readonly List<ImageScope> childSyncObject;

        private const AssignerRegularity containerEnabled = AssignerRegularity.PerSoloBus;
        private const int lastCategory = 0;

        private static readonly BoolValueEventArgs filterInstance = BoolValueEventArgs.True;
        private static readonly BoolValueEventArgs categoryAvailable = BoolValueEventArgs.False;
        private readonly DeploymentSerializer pathInstance;

        private readonly ControlManager containerCollection;

        private readonly StoreManager optionsPosition;
        /// <summary>
        /// Last published solo-in-place state. Only AllocatePartition writes it.
        /// </summary>
        private bool keywordsDisposed;

        public ComponentSet()
            : base(containerEnabled, lastCategory, AutoSection.Solo, LedColourType.White, true, false)
        {
            this.childSyncObject = new List<ImageScope>();
            this.StoreFunction(this.optionsPosition = new StoreManager("SoloInPlaceEnable", containerEnabled, lastCategory, 0, this));

            this.StoreAssignerFunction(this.containerCollection = new ControlManager("SoloInPlaceClear", containerEnabled, lastCategory, 0, this));

            this.pathInstance = new DeploymentSerializer("SoloInPlaceMuteMaster", containerEnabled, lastCategory, 0);
        }

        public PRIRORA.GenericFunctionLib.BoolGenericFunction UpdateEditor
        {
            get { return this.pathInstance; }
        }
        public PRIRORA.AssignerLib.AssignerFunction OpenQueue
        {
            get { return this.containerCollection; }
        }
        public bool UpdateAddin
        {
            get { return this.optionsPosition.CurrentBoolValue.BoolValue; }
        }
        public bool SortActivity
        {
            get { return this.keywordsDisposed; }
        }
        public void ResolveVector(ImageScope nameToken)
        {
            this.childSyncObject.Add(nameToken);
        }

        /// <summary>
        /// Buttons are re-attached before the state is recomputed, so AllocatePartition sees their
        /// current SortActivity.
        /// </summary>
        public void ResolveControl()
        {
            foreach (ImageScope soloButton in this.childSyncObject)
                soloButton.AttachReference();

            this.AllocatePartition();
        }
        public void AllocatePartition()
        {
            // Active only when enabled and at least one button is active. An empty list means
            // inactive.
            bool check = this.UpdateAddin && this.childSyncObject.Any( nameToken=>nameToken.SortActivity );
            // Master mute and the clear LED are pushed only on a change, so repeated calls raise
            // no extra value events.
            if (check != this.keywordsDisposed)
            {
                this.keywordsDisposed = check;
                this.pathInstance.SetValue(this.keywordsDisposed ? filterInstance : categoryAvailable, false, FunctionNewValueOrigin.Unknown);
                this.containerCollection.PublishDisk();
            }
        }
        /// <summary>
        /// Releases only the buttons that are active. With none active, nothing happens.
        /// </summary>
        public void SelectDevice()
        {
            foreach (ImageScope soloButton in this.childSyncObject)
            {
                if (soloButton.SortActivity)
                    soloButton.ListView();
            }
        }
    }
}
