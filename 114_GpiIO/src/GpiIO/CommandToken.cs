namespace PRIRORA.GpiIO
{
	using System;
	using System.Linq;
	using PRIRORA.RoutingEngine;
	using PRIRORA.NetworkTypes.GpioLib;

	/// <summary>
	/// GPO server modelling.
	/// </summary>
	public abstract class CommandToken
		: ControlHelper<GpoStatesEventArgs>, IconOptions
	{
		/// <summary>
		/// Serialises every state update so that a routed input and a direct GPO write cannot
		/// interleave their read, update and notify steps.
		/// </summary>
		private readonly object syncRoot = new object();

		private readonly GpioCollection initialStates;

		protected CommandToken(int count)
			: base(count)
		{
			this.initialStates = CreateInitialStates(count);
			this.SourceSummer = new AspectToken();
			this.SourceSummer.activeManager +=
				this.OnActivity;
		}

		private static GpioCollection CreateInitialStates(int count)
		{
			// Pins are numbered from 1, so a count of 4 gives pins 1, 2, 3 and 4, all Low.
			var numbers = Enumerable.Range(start: 1, count: count);

			var gpios = numbers.Select(CreateLowGpio);

			var list = gpios.ToList();

			return new GpioCollection(list);
		}

		protected abstract void OrderXmlFile();

		/// <summary>
		/// Restores every output to Low; only pins not already Low produce change events.
		/// </summary>
		public void DeployStore()
		{
			this.ApplyStates(this.initialStates);
		}

		public void DisposeReference(GpoCollection gpos)
		{
			var gpoList = gpos.GpoList;

			var gpios = gpoList.Select(ToGpio).ToList();

			var collection = new GpioCollection(gpios);

			this.ApplyStates(collection);
		}

		/// <summary>
		/// Publishes the current states under the same lock the updates use, so the snapshot is
		/// never taken partway through an update.
		/// </summary>
		public void CheckDatabase()
		{
			lock (this.syncRoot)
			{
				this.OrderXmlFile();

				this.SearchXmlFile(new GpoStatesEventArgs(States));
			}
		}

		private void ApplyRoutedInput(
			int destLeg,
			GpiCollection gpis,
			int sourceLeg)
		{
			lock (this.syncRoot)
			{
				// A working copy of the states; it is written back only when something changed.
				var current = States.GpioList.ToList();

				// Route legs count from 0 while pin numbers count from 1, so source leg 0 feeds
				// pin 1.
				int sourceNumber = sourceLeg + 1;

				var changed = BookmarkOptions.LoadPage(current, destLeg, gpis, sourceNumber);

				// A null result means the routed input changed nothing, so no states are written
				// and no events are raised.
				if (changed == null)
				{
					return;
				}

				// The states are stored first, then the subclass hook runs, then listeners are
				// told, so both the hook and the listeners see the new states.
				this.FindXmlFile(current);

				this.OrderXmlFile();

				this.SearchXmlFile(new GpoStatesEventArgs(States));
				
				this.RaiseGpiRouted(new PluginEventArgs(new GpiCollection(changed)));
			}
		}

		private void ApplyStates(GpioCollection gpios)
		{
			lock (this.syncRoot)
			{
				var current = States.GpioList.ToList();

				var changed = BookmarkOptions.EnablePane(current, gpios.GpioList);

				// An empty change list ends here, so repeating the same states raises no events.
				if (changed.Count == 0)
				{
					return;
				}

				this.FindXmlFile(current);

				this.OrderXmlFile();

				this.SearchXmlFile(new GpoStatesEventArgs(States));
				
				this.RaiseGpiRouted(new PluginEventArgs(new GpiCollection(changed)));
			}
		}

		public event EventHandler<PluginEventArgs> lockInstanceAndsyncObjectCache;

		private void RaiseGpiRouted(PluginEventArgs args)
		{
			this.lockInstanceAndsyncObjectCache?.Invoke(this, args);
		}

		/// <summary>
		/// The routed activity is expected to carry a GpiCollection; any other data arrives here as
		/// null.
		/// </summary>
		private void OnActivity(object sender, LineSetServerLayout<PluginEventArgs> args)
		{
			GpiCollection gpis = args.Activity.Data as GpiCollection;

			int sourceLeg = args.SourceLeg;

			int destLeg = args.DestLeg;

			this.ApplyRoutedInput(destLeg, gpis, sourceLeg);
		}

		/// <summary>
		/// Sent to UMDDesignerSetup component to  determine which
		///  TreeView to display. Either "Output" or "Input".
		/// </summary>
		string
			FormSetServerLayout.JoinEditor
		{
			get { return "Output"; }
		}

		/// <summary>
		/// A disable mask for the given device.
		/// Used to turn off either the source or dest
		///	(or both) side controls when a route out of or
		/// into this device is called. Some devices where input
		/// and output do not interact (For example, tally inputs)
		/// do not have to disable anything. Use enumeration RoutingPoint
		/// to select which side of the device to disable. This is a flag
		/// type of enumeration, so you can set DestPoint and SourcePoint
		/// to turn off both sides of the device.
		///	</summary>
	 	PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint FormSetServerLayout.
			DisableDevice
		{
			get
			{
				// Both sides are disabled whenever a route touches an output device.
				return 
					PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint
						.SourcePoint | 
					PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint
						.DestPoint;
			}
		}

		public override string ToString()
		{
			return "GPI Output: " + base.ToString();
		}

		/// <summary>
		/// The summer is unhooked before it is disposed so that no activity reaches this object
		/// after disposal; the base cleanup runs even if this throws.
		/// </summary>
		protected override void CopyBookmark(bool disposing)
		{
			try
			{
				if (!disposing)
				{
					return;
				}

				var summer = this.SourceSummer;

				if (summer != null)
				{
					summer.activeManager
					 -= this.OnActivity;

					summer.Dispose();
				}

				this.SourceSummer = null;
			}
			finally
			{
				base.CopyBookmark(disposing);
			}
		}

		private static Gpio CreateLowGpio(int number)
		{
			Gpio gpio = new Gpio(number, Gpio.State.Low);
			return gpio;
		}

		/// <summary>
		/// Any status other than Low is treated as High.
		/// </summary>
		private static Gpio ToGpio(Gpo gpo)
		{
			return new Gpio(
				gpo.Number,
				gpo.Status != Gpo.State.Low
					? Gpio.State.High
					: Gpio.State.Low);
		}

		private TreeNodeConverterServerLayout<DiskInvoker, PluginEventArgs> sourceSummer;

		public TreeNodeConverterServerLayout<DiskInvoker, PluginEventArgs> SourceSummer
		{
			get
			{
				return this.sourceSummer;
			}
			
			private set
			{
				this.sourceSummer = value;
			}
		}
	}
}
