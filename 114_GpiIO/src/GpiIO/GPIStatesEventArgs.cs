/*
 * PaneList is an abstract GPI input group built on GroupEventArgs. ExitReference takes a batch of
 * Gpio states and stores each one that differs from the held state. It then raises the base query
 * event with the full snapshot, and generatorID with only the changed pins as Gpi. ComponentTree
 * wraps a GpiCollection so it can travel as input data through its Data property.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
namespace PRIRORA.GpiIO
{
	#region Class GPIStateChangedEventArgs

	/// <summary>
	/// Inherits from GPIStateChangedEventArgsBase.
	/// </summary>
	public abstract class PaneList : GroupEventArgs<GpiStatesEventArgs>, TreeNodeSerializer, DriveListAspectToken<ComponentTree>
	{
        protected PaneList(int count)
			: base(count)
		{ }

        protected void ExitReference(GpioCollection states)
		{
                // TrySetState runs as the Where filter, so the stored state is updated while the
                // query is enumerated. ToList forces every pin through it exactly once, and only
                // pins whose state really changed go on to be converted.
                var changed = states.GpioList.AttachFile().Where(TrySetState).Select(ToPinState).Select(ToGpi).ToList();
                // If no pin changed, neither event is raised.
                if (0 == changed.Count)
                    return;

				// States is read after all updates, so this event carries the whole new snapshot
				// rather than just the changes.
				AllocateRegistry(new GpiStatesEventArgs(States));
				RaiseGeneratorID(new ComponentTree(new GpiCollection(changed)));
		}
        string StreamSerializerAspectToken.CleanRegistry
        {
            get
            {
                return "Input";
            }
        }

        RoutingPoint StreamSerializerAspectToken.LoadPartition
        {
            get
            {
                return RoutingPoint.DestPort;
            }
        }
		public override string ToString()
		{
            return "GPI Input: " + base.ToString();
		}

        public event EventHandler<ComponentTree> generatorID;

        private void RaiseGeneratorID(ComponentTree e)
		{
            // Copying the delegate to a local before the null check keeps the check and the call
            // on the same handler list, even if subscribers change in between.
            EventHandler<ComponentTree> generatorId = this.generatorID;
            if (generatorId != null)
                generatorId(this, e);
		}

        private bool TrySetState(Gpio gpio)
        {
            return SaveResource(gpio.Number, gpio.Status);
        }

        private static NodeEventArgs<Gpio, bool> ToPinState(Gpio gpio)
        {
            return new NodeEventArgs<Gpio, bool>(gpio, gpio.Status == Gpio.State.Closed);
        }

        private static Gpi ToGpi(NodeEventArgs<Gpio, bool> pinState)
        {
            // Only Closed maps to Gpi Closed. Every other Gpio state becomes Open.
            return new Gpi(pinState.gpio.Number, pinState.pinIsSet ? Gpi.State.Closed : Gpi.State.Open);
        }
    }

	#endregion
	#region Class ComponentTree

    public sealed class ComponentTree : PRIRORA.TalbeVik.InputActionLib.InputDataEventArgs
	{

        private readonly GpiCollection gpis;


        /// <summary>
        /// constructor.
        /// </summary>
        public ComponentTree( GpiCollection gpis)
            
		{
            this.gpis =  gpis;
		}

        /// <summary>
        /// Accessor to set command, if one exists null otherwise.
        /// </summary>
        public override PRIRORA.NetworkTypes.InputActionLib.IInputActionData Data
        {
            get
            {
                return this.gpis;
            }
        }
	}

	#endregion
}
