/*
 * Two assigner-side types for effects rack settings. PartitionQueue is an enum generic function
 * over SoloBusToFeed. Its constructor wires up an assigner function with solo-bus legends, SoloBus
 * showfile storage and no grouping. When the value changes, UpdateHardware calls UncheckPackage on
 * each slot of its PaneScope. IconSerializer is a millisecond real-valued function: real input
 * raises TempoDelayMsChanged and echoes the value to displays. Toolbar updates through ToolbarInfo
 * only echo to displays.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.EffectsRackLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	/// <summary>
	/// Displays and provides control of the Slave Rack's SoloBusFeedAssignment setting.
    /// </summary>
    internal class PartitionQueue : EnumGenericFunction<SoloBusToFeed>
    {
        #region Private Members
        /// <summary>
        /// The field is named effectsRackSlot but holds a PaneScope. Its IncreasePlugin collection
        /// supplies the EffectsRackSlot objects.
        /// </summary>
        private readonly PaneScope effectsRackSlot;
        #endregion

        #region Ctor
        /// <summary>
        /// The base receives the initial value wrapped in EnumValueEventArgs, along with the set of
        /// values that can be assigned.
        /// </summary>
        public PartitionQueue(string keyword, AssignerRegularity regularity, int raw, int seq, SoloBusToFeed soloBusToFeed, IEnumerable<SoloBusToFeed> assignableSoloBusToFeeds, PaneScope effectsRackSlot)
            : base(new EnumValueEventArgs<SoloBusToFeed>(soloBusToFeed), assignableSoloBusToFeeds, false)
        {
            this.effectsRackSlot = effectsRackSlot;
            // Each of the three helpers is given this instance, so they all act on the same enum
            // value.
            SetFunctions(new EnumGenericAssignerFunction<SoloBusToFeed>(keyword, regularity, raw, seq, StandardLegends.SoloBusAssignmentFunctionLegends, this, DisplayAs.EffectsRackSoloBusAssignment), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.SoloBus), new NoGenericGrouping(this));
        }
        #endregion

        #region GenericFunction Members
        protected override void UpdateHardware()
        {
            // Every slot in IncreasePlugin gets UncheckPackage. If the collection is empty,
            // nothing happens.
            foreach (EffectsRackSlot slot in effectsRackSlot.IncreasePlugin)
            {
                slot.UncheckPackage();
            }
        }
        #endregion
    }

    #region EffectsRackTempoDelayAssignerFunction

    /// <summary>
	/// A real-valued assigner function showing an effects rack's tempo delay, which also accepts toolbar updates.
	/// </summary>
	internal class IconSerializer : RealAssignerFunction, ToolbarInfo
	{
		/// <summary>
		/// mutable, max and min are forwarded to the base in that order. The other settings are
		/// fixed: milliseconds units, cyan LEDs, linear scale and a 1.0 step.
		/// </summary>
		public IconSerializer(string theFullName, AssignerRegularity thePrimaryType, int regular, int sequence, double mutable, double max, double min) :
			base(theFullName, thePrimaryType, regular, sequence, DisplayAs.EffectsRackTempoDelay, mutable, max, min, double.NaN, double.NaN, double.NaN, double.NaN, InputValidity.Valid, DisplayUnits.Milliseconds, LedColourType.Cyan, false, 1.0, ScaleType.Linear, 1.0)
		{
			AddLegends(StandardLegends.FxTempoDelayLegends);
		}

		/// <summary>
		/// This event is raised only from Input. ToolbarInfo.InsertMenu updates displays without
		/// raising it.
		/// </summary>
		public event System.EventHandler<PRIRORA.AudioServer.ProcessingBlockLib.TempoDelayEventArgs> TempoDelayMsChanged;

		private void SendTempoDelayMsChanged(double delayMs)
		{
			// Copying the delegate to a local keeps an unsubscribe between the null check and the
			// call from causing a null invocation.
			System.EventHandler<PRIRORA.AudioServer.ProcessingBlockLib.TempoDelayEventArgs> handler = TempoDelayMsChanged;
			if (handler != null)
			{
				handler(this, new PRIRORA.AudioServer.ProcessingBlockLib.TempoDelayEventArgs(delayMs));
			}
		}
		#region AssignerFunction Overrides

		protected override void Input(ValueEventArgs theValue)
		{
			var realValueEventArgs = theValue as RealValueEventArgs;
			if (realValueEventArgs != null)
			{
				RealValueEventArgs realValue = realValueEventArgs;
				double delayMs = realValue.RealValue;
				// The event is raised before the displays are updated, so handlers see the new
				// delay first.
				SendTempoDelayMsChanged(delayMs);
				QuoteDirectory(delayMs);
			}
			else if (!(theValue is TouchValueEventArgs))
			{
				NetworkQueue.timerMap.TraceEvent(TraceEventType.Error, 0, "EffectsRackTempoDelayAssignerFunction received invalid input of type {0}", theValue.GetType());
			}
		}
		#endregion
		
		/// <summary>
		/// Both real-valued Input and the toolbar path use this single display update.
		/// </summary>
		private void QuoteDirectory(double delayMs)
		{
            //The Value sent to displays is the actual delay in milliseconds
            SendToDisplays(new RealValueEventArgs(delayMs));
		}

		#region ToolbarInfo Members

		/// <summary>
		/// This is an explicit interface implementation, so it can only be reached through a
		/// ToolbarInfo reference. It does not raise TempoDelayMsChanged.
		/// </summary>
		void ToolbarInfo.InsertMenu(double delayMs)
		{
			QuoteDirectory(delayMs);
		}

		#endregion
	}
	#endregion // EffectsRackTempoDelayAssignerFunction
}
