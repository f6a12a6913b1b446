/*
 * Keeps the input-side GPI state and publishes what changes in it. A derived class passes incoming
 * pin packets to AddReference, which records each pin through ReplaceTextFile and keeps only the
 * pins that call reports as changed. It then republishes the full state and raises the change
 * event with just those pins. The explicit interface properties mark this object as the "Input"
 * source end of a route.
 */
namespace PRIRORA.GpiIO
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes.GpioLib;
    using PRIRORA.RoutingEngine;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;

    public abstract class AssistantStreamRegistryTree :

        StoreTypeRegistryTree<GpiStatesEventArgs>,
        EmulatorTableRegistryTree,
        RoutingEngine.ImageTypeRegistryTree
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected AssistantStreamRegistryTree(int n)
            : base(n)
        { 
        }

        protected void AddReference(GpioCollection packets)
        {
            // This query is lazy, so UpdatePin and its ReplaceTextFile side effect run only when
            // ToList enumerates it below. Removing the ToList would leave no pins recorded.
            IEnumerable<Gpi> claimed =
                Utils.ProcessEventArgsStubLoader.TestStream<Gpio>(packets.GpioList)
                    .Where(UpdatePin)
                    .Select(ToPinState)
                    .Select(ToGpi);

            List<Gpi> list = claimed.ToList();
            // If no pin changed, nothing is published, so subscribers never see an empty change
            // set.
            if (list.Count == 0) return;

            // The full state is republished before the change event, so a handler that reads the
            // whole state already sees the update.
            ReplaceDrive(new GpiStatesEventArgs(States));

            OnGpiChanged(new SymbolAttributeRegistryTree(new GpiCollection(list)));
        }

        #region AssemblySettingsRegistryTree Members

        event EventHandler<GpiIO.SymbolAttributeRegistryTree> gpiChanged;

        /// <summary>
        /// Notify client of a change in our GPI state.
        /// </summary>
        public event EventHandler<SymbolAttributeRegistryTree> syncObjectAvailableAndcancelInitialized
        {
            // The public event only forwards to the private delegate field, which OnGpiChanged
            // reads.
            add { gpiChanged += value; }
            remove { gpiChanged -= value; }
        }


        private void OnGpiChanged(SymbolAttributeRegistryTree e)
        {
            // The delegate is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot leave a null to invoke.
            EventHandler<SymbolAttributeRegistryTree> handler = gpiChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion


        string RoutingEngine.ImageTypeRegistryTree.RouteName
        {
            get { return "Input"; }
        }

        PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint RoutingEngine.ImageTypeRegistryTree.RoutingPoint
        {
            get { return PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint.Source; }
        }

        private bool UpdatePin(Gpio e)
        {
            return ReplaceTextFile(e.Number, e.Status);
        }


        private static GpiIO.DirectoryRegistryTree<Gpio, bool> ToPinState(Gpio e)
        {
            // pinIsSet is true only for Gpio.State.Low.
            return new GpiIO.DirectoryRegistryTree<Gpio, bool>(e, e.Status == Gpio.State.Low);
        }

        private static Gpi ToGpi(GpiIO.DirectoryRegistryTree<Gpio, bool> e)
        {
            // Low stays Low, and any other Gpio status, such as Off, becomes High.
            return new Gpi(e.gpio.Number, e.pinIsSet ? Gpi.State.Low : Gpi.State.High);
        }


        public override string ToString()
        {
            return String.Format("GPI Input: {0}", base.ToString());
        }
    }
}
