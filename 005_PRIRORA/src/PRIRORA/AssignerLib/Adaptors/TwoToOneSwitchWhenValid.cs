/*
 * Chooses the active side from the on function's output validity, with no input or output locking.
 * Each time the on side's control gets prepare data, the on side becomes active if it reports
 * OutputValid and the off side otherwise.
 */
using PRIRORA.NetworkTypes;

#pragma warning disable CS1591

namespace PRIRORA.AssignerLib.Adaptors
{
    public class TwoToOneSwitchWhenValid : TwoToOneSwitchBase
    {
        public TwoToOneSwitchWhenValid(
            FunctionId offOriginalFunctionId,
            FunctionId onOriginalFunctionId,
            FunctionId combinedFunctionId,
            string[] combinedFunctionLegends = null,
            FunctionType? pullLegendsFrom = null,
            FunctionType? pullColourFrom = null
        ) :
            base(offOriginalFunctionId,
                 onOriginalFunctionId,
                 combinedFunctionId,
                 combinedFunctionLegends,
                 pullLegendsFrom,
                 pullColourFrom
            )
        {
        }

        /// <summary>
        /// Prepare data from the off side never changes the selection.
        /// </summary>
        protected override void UpdateActiveFunctionOnControlPrepareDataChanged(TwoToOneSwitchBase.FunctionType functionType, PrepareEventArgs prepareData)
        {
            if (functionType == TwoToOneSwitchBase.FunctionType.OnFunction)
            {
                bool isValid = prepareData.OutputValid == OutputValidity.OutputValid;

                SetActiveFunction(isValid);
            }
        }
    }
}
