using PRIRORA.AssignerLib;
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Snapshots
{
/// <summary>
/// Assigner function sending events to SnapShot class.
/// </summary>
	public class CrossfadeFilterDisplayAssignerFunction : AssignerFunction 
	{

        /// <summary>
        /// Raised synchronously on the posting thread for every input value; with no subscriber the
        /// posting is dropped silently.
        /// </summary>
        public event EventHandler<SetCrossfadeFilterValueEventArgs> InputCallback;

        #region constructors
		/// <summary>
		/// Construct described UI function.
		/// </summary>
		/// <param name="name"></param>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        /// <param name="index"></param>
        public CrossfadeFilterDisplayAssignerFunction( string name,
                                                       AssignerRegularity regularity,
                                                       int regular,
                                                       int index ) :
            base(name, regularity, regular, index, DisplayAs.DisplayAsCrossfadeFilter)
        {
        }
        #endregion

        
        /// <summary>
        /// React to an input value posting. Inherited abstract method.
        /// </summary>
        /// <param name="e"></param>
		protected override void Input(ValueEventArgs e)
		{
		    // The cast throws InvalidCastException if any other ValueEventArgs type reaches this
		    // function.
		    if (InputCallback != null) InputCallback(this, (SetCrossfadeFilterValueEventArgs)e);
		}
	}
}
