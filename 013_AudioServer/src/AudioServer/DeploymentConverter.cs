/*
 * Reports which effects rack slot feeds a DSP destination, as a value sent only to displays.
 * UpdateBitmap moves the RoutesChanged subscription from the previous destination's route monitor
 * to the new one. FormatStore, the handler, examines the routes and sends either the slot number
 * or an empty slot id to displays. Input from the assigner side is not expected and is only traced
 * as an error.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;

namespace AudioServer
{
	/// <summary>
	/// Insert Rack Slot Assigner Function
	/// </summary>
	internal class DeploymentConverter : DisableableAssignerFunction
	{
		private IDspDest dspDest;

		private static readonly EffectsRackSlotIdValueEventArgs DefaultValue =
			new EffectsRackSlotIdValueEventArgs();


		/// <summary>
		/// Public constructor
		/// </summary>
		/// <param name="header"></param>
		/// <param name="regularity"></param>
		/// <param name="regular"></param>
		/// <param name="baseIndex"></param>
		public DeploymentConverter( string header, AssignerRegularity regularity, int regular, int baseIndex)
			: base( header, regularity, regular, baseIndex, DisplayAs.EffectsRackGui, DefaultValue, InputValidity.Validity2, OutputValidity.Validity2, DisplayUnits.LinearUnit, LedColourType.None )
		{
			// Replaces the input validity passed to the base constructor with Validity1.
			SetInputValidity( InputValidity.Validity1, true );
		}

		protected override void Input( ValueEventArgs e )
		{
			StubType.queryHeader.TraceEvent( TraceEventType.Error, 0, "InsertRackSlotAssignerFunction received Input() but shouldn't." );
		}

		public void UpdateBitmap(IDspDest dest)
		{
			var router = DeviceEnvironment.Instance.Services.Get<DspSignalRouter>();
			// A deregistered dest has no monitor left, so there is nothing to unsubscribe from.
			var oldMonitor = dspDest != null ? router.GetInputRouteMonitor(dspDest) : null;
			if (oldMonitor != null)
			{
				oldMonitor.RoutesChanged -= FormatStore;
			}
			dspDest = dest;
			// The handler on the previous dest is removed first, so FormatStore runs once for
			// each change.
			router.GetInputRouteMonitor(dest).RoutesChanged += FormatStore;
		}

		/// <summary>
		/// Sets found only when every route source lies under the DSP sub-host address and its
		/// CreateNester() equals that of the first route's source; the slot is then taken from the
		/// first route's source. For example, two routes from the same nested DSP address give that
		/// address's Slot, while a single source outside the DSP sub-host gives the empty value.
		/// </summary>
		public void FormatStore( object sender, RoutesEventArgs<IDspDest> e )
		{
			bool found = false;
			int slot = -1;

			// With no destination set yet, or with an empty route list, the empty slot id is sent.
			if (dspDest != null)
			{
				Route[] routes = e.Routes;
				if (routes.Length > 0)
				{
					Address dest = routes[0].Source.Address;
					var dspSubHost = SubHostLookup.Instance.GetSubHost(SubHostID.Dsp);
					Address dspAddress = dspSubHost.Address;
					found = routes.Select( route => route.Source.Address ).All( address =>
					                                             {
						                                             if ( dspAddress.Nests( address ) )
						                                             {
							                                             return ( address.CreateNester( ).Equals( dest.CreateNester( ) ) );
						                                             }
						                                             return false;
					                                             }
						);

					if (found)
					{
						slot = dest.Slot;
					}
				}
			}

			EffectsRackSlotIdValueEventArgs value;

			if (found)
			{
				value = new EffectsRackSlotIdValueEventArgs(slot);
			}
			else
			{
				value = new EffectsRackSlotIdValueEventArgs();
			}

			StubType.queryHeader.TraceEvent( TraceEventType.Verbose, 0, "Updating Rack Slot ID function for {0}, {1} to {2}", Regularity, Regular, value );
			SendToDisplays( value );
		}
	}
}
