/*
 * Integer knob function with a default of 0, bounded by the full Int32 range and stored with the
 * showfile. It sends nothing itself: each hardware update only invokes the callback given at
 * construction. ClearTextFile reports 0 while the block is attached to Lisa and the current value
 * otherwise. ClearProject sets input and output validity for the given device type.
 */
#region Using Directives

using System;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.UtilsLib;

using GenericFunction = PRIRORA.GenericFunctionLib.GenericFunction;
using GenericAssignerFunction = PRIRORA.GenericFunctionLib.GenericAssignerFunction;
using Action = System.Action;

#endregion

namespace AudioServer
{
	internal class SolutionEditor : IntRealGenericFunction
	{
        
		public SolutionEditor(string name, AssignerRegularity panner, int number, int index,
			string[] assignerLegends, Action cacheMessage, DockingPaneDesigner audioServer)
			: base (defaultValue, minValue, maxValue, minValue, maxValue, false)
		{ 
            oscFunction = audioServer;
			sendValue = cacheMessage;

            var kgaf = new KnobGenericAssignerFunction(new FunctionId(name, panner, number, index), 
				DisplayAs.DisplayAsNothing, assignerLegends, this);
			SetFunctions (kgaf, new ShowfileStorageGenericStorage (this, GenericStorageProjectItemType.PathProcessing),
				new NoGenericGrouping(this));
		}


        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);
        /// <summary>
        /// The Int32 limits are held as doubles and each is passed twice to the base constructor.
        /// </summary>
        private static readonly double minValue = Int32.MinValue;
        private static readonly double maxValue = Int32.MaxValue;

        protected override void UpdateHardware ()
		{
			// A null callback makes hardware updates a no-op.
			var onSendValue = sendValue;
			if (onSendValue != null)
			{
				onSendValue();
			}
		}
		
		
		internal int ClearTextFile
		{
			// The block's current device is read on each call, so the result changes when the
			// block is attached to another device.
			get { return oscFunction.AttachMethod == OscDeviceType.Lisa ? 0 : CurrentIntValue; }
		}
		
		
		internal void ClearProject(OscDeviceType deviceType)
		{
			// Lisa makes the function invalid for both input and output.
			if (deviceType.Equals (OscDeviceType.Lisa))
			{
				GenericAssignerFunction.SetInputValidity (InputValidity.InputInvalid, true);
				GenericAssignerFunction.SetOutputValidity (OutputValidity.OutputInvalid, true);
			} else if(deviceType.Equals (OscDeviceType.Audition))
			{
				
				// For Audition, only per-OSC-control-path functions become invalid; any other
				// regularity stays valid for input and output.
				var requestOption = GenericAssignerFunction.Regularity;
				GenericAssignerFunction.SetInputValidity (
                    requestOption == AssignerRegularity.PerOscControlPath ? InputValidity.InputInvalid : InputValidity.InputValid, true);
				GenericAssignerFunction.SetOutputValidity (
                    requestOption == AssignerRegularity.PerOscControlPath ? OutputValidity.OutputInvalid : OutputValidity.OutputValid, true);
			} else
			{
				// Every other device type is valid for both input and output.
				GenericAssignerFunction.SetInputValidity (InputValidity.InputValid, true);
				GenericAssignerFunction.SetOutputValidity (OutputValidity.OutputValid, true);
			}
		}

		readonly Action sendValue;
		readonly DockingPaneDesigner oscFunction;
	}
}
