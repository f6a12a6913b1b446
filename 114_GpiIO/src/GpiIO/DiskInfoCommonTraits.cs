/*
 * Models the GPI input side: a base class that reports pin changes and the event-args type that
 * carries them. A subclass passes pin readings to ReplaceDockingPane, which keeps only the pins
 * ProcessPane reports as changed, republishes the full States, then raises
 * pathCacheAndsyncObjectCache with just those pins as Gpi values.
 */
namespace PRIRORA.GpiIO
{
	using System;
	using System.Linq;

	using PRIRORA.RoutingEngine;

	using PRIRORA.NetworkTypes.GpioLib;

	/// <summary>
	/// GPI server modelling.
	/// </summary>
	public abstract class DiskInfo : ControlHelper<GpiStatesEventArgs>, DiskInvoker
	{
		protected DiskInfo(int count)
			: base(count)
		{
		}

		protected void ReplaceDockingPane(GpioCollection gpios)
		{
			// Where is lazy, so ProcessPane runs for each pin only when ToList below enumerates
			// it, which happens before the empty check.
			var changed = Utils.ToolboxOptionsServerLayout.LoadPage<Gpio>(gpios.GpioList).Where(this.HasChanged);

			var pinStates = changed.Select(ToPinState);

			var gpis = pinStates.Select(ToGpi).ToList();

			// When no pin changed, neither event is raised.
			if (gpis.Count == 0)
			{
				return;
			}

			this.SearchXmlFile(new GpiStatesEventArgs(this.States));

			this.RaiseGpiChanged(new PluginEventArgs(new GpiCollection(gpis)));
		}

		string FormSetServerLayout.JoinEditor
		{
			get { return "Input"; }
		}

		PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint FormSetServerLayout.DisableDevice
		{
			get
			{
				// Returns None, so a route into or out of an input device disables no controls.
				return PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint.None;
			}
		}

		public override string ToString()
		{
			return "GPI Input: " + base.ToString();
		}

		public event EventHandler<PluginEventArgs> pathCacheAndsyncObjectCache;

		private void RaiseGpiChanged(PluginEventArgs args)
		{
			this.pathCacheAndsyncObjectCache?.Invoke(this, args);
		}

		private bool HasChanged(Gpio gpio)
		{
			return this.ProcessPane(gpio.Number, gpio.Status);
		}

		private static ConditionStream<Gpio, bool> ToPinState(Gpio gpio)
		{
			return new ConditionStream<Gpio, bool>(gpio, gpio.Status == Gpio.State.High);
		}

		private static Gpi ToGpi(ConditionStream<Gpio, bool> pinState)
		{
			return new Gpi(
				pinState.gpio.Number,
				pinState.pinIsSet
					? Gpi.State.High
					: Gpi.State.Low);
		}
	}

	public sealed class PluginEventArgs : InputDataEventArgs
	{
		private readonly GpiCollection gpis;

		public PluginEventArgs(GpiCollection gpis)
		{
			this.gpis = gpis;
		}

		/// <summary>
		/// CommandToken casts this back to GpiCollection when it handles routed activity.
		/// </summary>
		public override IInputActionData Data
		{
			get { return gpis; }
		}
	}
}
