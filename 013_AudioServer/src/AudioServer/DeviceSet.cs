using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	/// <summary>
	/// A DAW Type set function.
	/// </summary>
    class DeviceSet : EnumGenericFunction<DawType>
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="functionName">The function name.</param>
		/// <param name="regularity">The assigner regularity.</param>
		/// <param name="firstId">The first assigner value.</param>
		/// <param name="secondId">The second assigner value.</param>
		/// <param name="lineIndex">The line to remove on hardware update.</param>
		/// <param name="dialogAttribute">The dialog attribute.</param>
        public DeviceSet( string functionName, AssignerRegularity regularity,
            int firstId, int secondId, int lineIndex,
			DialogAttribute dialogAttribute ) 
			: base( defaultValue, dawTypes, false )
		{
			// Kept so UpdateHardware can remove this line from the dialog whenever the hardware is
			// updated.
			this.lineIndex = lineIndex;
			this.dialogAttribute = dialogAttribute;
			SetFunctions(
                new EnumGenericAssignerFunction<DawType>( functionName, regularity,
					firstId, secondId, categoryNames, this, DisplayAs.DawType ),
				new ShowfileStorageGenericStorage( this, GenericStorageProjectItemType.DrumComputer ),
				new NoGenericGrouping( this )
				);
			// With only one DAW type in the list, the input validity is Partial; adding a second
			// type to dawTypes makes it Full.
			GenericAssignerFunction.SetInputValidity( dawTypes.Length >= 2 ? InputValidity.Full : InputValidity.Partial, true );
		}

        /// <summary>
        /// The default must be one of dawTypes, since the base class is given both and the list
        /// holds only Pyramix.
        /// </summary>
        private static readonly EnumValueEventArgs<DawType> defaultValue = new EnumValueEventArgs<DawType>( DawType.Pyramix );
		/// <summary>
		/// The length of this array decides the input validity set in the constructor.
		/// </summary>
		private static readonly DawType[] dawTypes = new DawType[ ] { DawType.Pyramix };
		private readonly DialogAttribute dialogAttribute;
		private readonly int lineIndex;
		/// <summary>
		/// Passed to the assigner function as its category names.
		/// </summary>
		private static readonly string[ ] categoryNames = { "DAW", "DAW Type" };

		/// <summary>
		/// Updates the hardware.
		/// </summary>
		protected override void UpdateHardware( )
		{
			// Each hardware update removes the line at lineIndex, so the index must still be valid
			// in the dialog at that time.
			dialogAttribute.RemoveLine( lineIndex );
		}
	}
}
