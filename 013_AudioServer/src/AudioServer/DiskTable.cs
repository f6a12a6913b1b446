using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	/// <summary>
	/// Holds one on/off flag per band, GroupFactory.reasonCount flags in all, and allows at most
	/// cloneCount of them on at once. There is no knob of its own, so changes only come through
	/// ExitImage and ResolveStore.
	/// </summary>
	class DiskTable : GenericFunction
	{
		private readonly GroupFactory fc;
		readonly int cloneCount;

		public DiskTable(string session, AssignerRegularity functionLockout, int group, int id,
			GroupFactory fc, int cloneCount) :
			base(new BoolListValueEventArgs(Enumerable.Repeat(false, GroupFactory.reasonCount).ToList()), false)
		{
			SetFunctions(new NoGenericAssignerFunction(session, functionLockout, group, id, this),
				new SnapshotStorageGenericStorage(this, fc.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));

			// settings
			this.fc = fc;
			this.cloneCount = cloneCount;
		}

		public BoolListValueEventArgs LoadBitmap => CurrentValue as BoolListValueEventArgs;

		/// <summary>
		/// Only a press-and-release changes anything. Turning a band off is always allowed, while
		/// turning one on is refused once cloneCount bands are already on.
		/// </summary>
		public void ExitImage(int band, SwitchValueEventArgs val)
		{
			if (val.SwitchValue == SwitchEventType.PressAndRelease)
			{
				// if we're turning on a new band and already have the maximum number active, ignore the action
				if (!LoadBitmap.BoolListValue[band] && cloneCount <= CleanFunction)
				{
					TextFileStream.activeSession.TraceEvent(TraceEventType.Error, 0, "Unable to turn on band " + band + ", max bands already active");
					return;
				}

				// flip band
				var newVals = new List<bool>(LoadBitmap.BoolListValue) { [band] = !LoadBitmap.BoolListValue[band] };

				SetValue(new BoolListValueEventArgs(newVals), false);
			}
		}

		/// <summary>
		/// Only ever turns a band on, never off. Calling it for a band that is already on does
		/// nothing.
		/// </summary>
		public void ResolveStore(int band)
		{
			// no action if band alraedy active
			if (LoadBitmap.BoolListValue[band])
				return;

			// if we're turning on a new band and already have the maximum number active, ignore the action
			if (cloneCount <= CleanFunction)
			{
				TextFileStream.activeSession.TraceEvent(TraceEventType.Error, 0, "Unable to turn on band " + band + ", max bands already active");
				return;
			}

			var newVals = new List<bool>(LoadBitmap.BoolListValue) { [band] = true };

			SetValue(new BoolListValueEventArgs(newVals), false);
		}

		/// <summary>
		/// Counts the bands that are currently on. With flags true,false,true it gives 2.
		/// </summary>
		public int CleanFunction => LoadBitmap.BoolListValue.Count(x => x);

		protected override void UpdateHardware()
		{
			fc.CloneTemplate();
		}

	}
}
