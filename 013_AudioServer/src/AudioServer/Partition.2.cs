using System;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.DataObjects;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{

	/// <summary>
	/// This class is for the Switches that choose a settings / output method.
	/// </summary>
	/// <typeparam name="T">Options type</typeparam>
	internal class Partition<T> : EnumGenericFunction<T>, BuilderDictionary where T : struct
	{
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Function name</param>
        /// <param name="regularity">Assigner regularity</param>
        /// <param name="channel">Channel</param>
        /// <param name="index">Index</param>
        /// <param name="legends">Legends</param>
        /// <param name="resolver">Owner of this function</param>
        /// <param name="initialValue">Initial value</param>
        /// <param name="include">Values to include</param>
	    public Partition(string name, AssignerRegularity regularity, int channel, int index, string[] legends, PathResolver resolver, EnumValueEventArgs<T> initialValue,
                                        System.Collections.Generic.IEnumerable<T> include = null)
	        : base(initialValue, include, false)
	    {
	        // The resolver decides whether UpdateHardware raises the event, and it supplies the
	        // snapshot sort plugin.
	        sessionID = resolver;
            // Unlike the showfile switches, this value is stored with snapshots and is not
            // grouped.
            SetFunctions(new EnumGenericAssignerFunction<T>(name, regularity, channel, index, legends, this, DisplayAs.Legends), 
                new SnapshotStorageGenericStorage(this, resolver.SortPlugin),
                new NoGenericGrouping(this));
	    }

		#region Events

		/// <summary>
		/// Inform the hardware that a value has changed.
		/// </summary>
		public event EventHandler userDataPosition;
        /// <summary>
        /// Inform the hardware that a value has changed.
        /// </summary>
        private void RaiseValueChanged()
        {
            // The handler is copied so that an unsubscribe during the call cannot null it out
            // after the check.
            var handler = userDataPosition;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
		#endregion

		protected readonly PathResolver sessionID;

		#region hookable things

		/// <summary>
		/// Same as CurrentEnumValue.EnumValue
		/// </summary>
		public T LoadToolbar { get { return CurrentEnumValue.EnumValue; } }

		#endregion

		#region ConfigFunction Members

		/// <summary>
		/// This raises the event every time, without the JoinCommand check that UpdateHardware
		/// applies.
		/// </summary>
		void BuilderDictionary.EditResource()
		{
		    RaiseValueChanged();
		}

		#endregion

		#region Other overridden methods

		///<summary>
		/// No actual hardware here.  However, update statics here insteadof in NewValue so that snapshot recall can store and recall statics.
		///</summary>
		protected override void UpdateHardware()
		{
			// Subscribers hear about a value change only while the resolver's JoinCommand is true.
			if (sessionID.JoinCommand)
                RaiseValueChanged();
		}

		#endregion
	}
}
