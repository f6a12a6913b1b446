/*
 * Maps between a control position range and a meter function value for one display type.
 * FunctionToControl takes SplitStub's normalized level and scales it linearly into the range from
 * controlMinimum to controlMaximum. ControlToFunction normalizes a position against that span and
 * passes it to DeleteToolbox. UseMe accepts only real-valued prepare arguments whose travel limits
 * equal the display type's limits from PublishDockingPane and AllocateNode.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.MeterSlotsLib;
using PRIRORA.DisplayUtils.Laws;

namespace PRIRORA.MeterSlotsLib
{
	/// <summary>
	/// Law mapping meter levels to control positions.
	/// </summary>
	public class DialogOptionsRegistryTree : ILaw
    {
        #region Private Fields

        private readonly MeterDisplayType displayType;
        private readonly double controlMinimum;
        private readonly double controlMaximum;

        #endregion

        public DialogOptionsRegistryTree(MeterDisplayType inputDisplayUnits, double inputControlMinimum, double inputControlMaximum)
		{
			this.displayType = inputDisplayUnits;
			this.controlMinimum = inputControlMinimum;
			this.controlMaximum = inputControlMaximum;
        } 

        #region ILaw Members

        public double ControlToFunction(double controlPosition)
        {
            // Subtracts controlMinimum and divides by the span, so this is the exact
            // inverse of FunctionToControl.
            return FunctionServiceRegistryTree.DeleteToolbox((controlPosition - this.controlMinimum) / (this.controlMaximum - this.controlMinimum), this.displayType);
        }

        public double FunctionToControl(double functionValue)
        {
            double level = FunctionServiceRegistryTree.SplitStub(functionValue, this.displayType);
            // Linear interpolation: with a control range of 0 to 100, a level of 0.25 gives 0 +
            // 0.25 × 100 = 25.
            return this.controlMinimum + level * (this.controlMaximum - this.controlMinimum);
        }

        public bool UseMe(PrepareEventArgs input)
        {
            RealPrepareEventArgs r = input as RealPrepareEventArgs;
            if (r != null)
            {
                double minLevel = r.TravelMin;
                double currentMinLevel = FunctionServiceRegistryTree.PublishDockingPane( this.displayType);

                // Equals compares exactly, so any other travel range makes this law decline with
                // false, as does an argument that is not RealPrepareEventArgs.
                if (minLevel.Equals(currentMinLevel))
                {
                    double maxLevel = r.TravelMax;
                    double currentMaxLevel = FunctionServiceRegistryTree.AllocateNode( this.displayType );

                    return maxLevel.Equals( currentMaxLevel );
                }
            }
            return false;
        }

        #endregion
    }
}
