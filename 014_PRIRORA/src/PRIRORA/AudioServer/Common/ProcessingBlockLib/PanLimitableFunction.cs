/*
 * Base for pan parameters whose value is capped by another parameter in the same pan section, such
 * as depth by front/rear or height by bottom/top. PanLimitableAssignerFunction sends each knob
 * request through LimitOutputValue, which reads the limiting function's current value and applies
 * the LimitDelegate before the base limits run. A fixed-value instance always returns InitValue
 * from RestrictValue and reports invalid input to its assigner.
 */
using System.Collections.Generic;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Options;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    abstract class PanLimitableFunction : PanningRealGenericFunction, IAppliesValidity
    {
        /// <summary>
        /// Takes the value this function asks for and the limiting function's current value, and
        /// returns the value to use; returning the request unchanged means no cap.
        /// </summary>
        public delegate double LimitDelegate(double requestedValue, double limitingFunctionValue);

        private readonly PanLimitableFunction.LimitDelegate m_limitFunc;
        private readonly PanParameter m_limitingFunctionPanParameter;
        /// <summary>
        /// When true, the value stays pinned to InitValue and input validity is always reported as
        /// invalid.
        /// </summary>
        private readonly bool m_hasFixedValue;

        protected PanLimitableFunction(string name,
                                       AssignerRegularity regularity,
                                       int regular,
                                       int index,
                                       IReadOnlyList<string> legends,
                                       PanSection panSection,
                                       RealValueEventArgs initValue,
                                       double minValue,
                                       double maxValue,
                                       DisplayAs displayAs,
                                       PanParameter panParameter,
                                       PanParameter limitingFunctionPanParameter,
                                       LimitDelegate limitFunc,
                                       bool hasFixedValue = false)
            : base(panSection, panParameter,
                  initValue, minValue, maxValue, double.NaN, double.NaN)
        {
            m_hasFixedValue = hasFixedValue;
            m_limitingFunctionPanParameter = limitingFunctionPanParameter;

            m_limitFunc = limitFunc;

            var assignerFunction = new PanLimitableAssignerFunction(name, regularity, regular,
                                                                    index, displayAs, legends, this);


            GenericStorage storage;
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Panning);
            }

            SetFunctions(assignerFunction,
                         storage,
                         new LinkToMasterSlaveGenericGrouping(this)
                         );
        }

        /// <summary>
        /// For example, if the delegate maps a request of 80 to 60, a new RealValueEventArgs of 60
        /// replaces the request; if it returns 80, the original object passes on untouched. Either
        /// way base.LimitOutputValue still runs on the result.
        /// </summary>
        public override ValueEventArgs LimitOutputValue(ValueEventArgs requestedVal)
        {
            var requestedRealVal = requestedVal as RealValueEventArgs;
            PriroraAssert.Assert(requestedRealVal != null);

            var assignableVal = requestedVal;

            // The limiting function is found by parameter in this function's pan section. If it is
            // not a PanningRealGenericFunction or is disabled, no cap is applied.
            var limitingPanGenericFunction = PanFunctionHelper.PanSection.GetPanningFunction(m_limitingFunctionPanParameter).AsGenericFunction as PanningRealGenericFunction;

            if (limitingPanGenericFunction != null && limitingPanGenericFunction.PanFunctionHelper.FunctionEnabled)
            {
                var limitingFuncValue = limitingPanGenericFunction.CurrentRealValue.RealValue;
                var thisFunctionValue = requestedRealVal.RealValue;

                var limitedValue = m_limitFunc(thisFunctionValue, limitingFuncValue);
                if (limitedValue != thisFunctionValue)
                {
                    assignableVal = RealValueEventArgs.GetRealValueEventArgs(limitedValue);
                }
            }

            return base.LimitOutputValue(assignableVal);
        }

        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            // There are cases where we need a PanLimitableFunction to have a fixed value regardless of sends,
            // so this has to happen here, not in PanGenericFunctionHelper.

            if (m_hasFixedValue)
            {
                // The requested value is ignored entirely, so neither sends nor the base
                // restriction can move a fixed function.
                return InitValue;
            }

            return base.RestrictValue(requestedVal);
        }

        #region Validity
        /// <summary>
        /// Maps true to valid input and output and false to invalid for both, then defers to the
        /// nullable overload.
        /// </summary>
        void IAppliesValidity.ApplyExternalValidity(bool valid)
        {
            ((IAppliesValidity)this).ApplyExternalValidity(valid ? InputValidity.InputValid : InputValidity.InputInvalid,
                                                           valid ? OutputValidity.OutputValid : OutputValidity.OutputInvalid);
        }

        void IAppliesValidity.ApplyExternalValidity(InputValidity? inputValidity, OutputValidity? outputValidity)
        {
            // A fixed-value function always reports invalid input to its assigner; output validity
            // passes through as given, including null.
            GenericAssignerFunction.SetValidity(m_hasFixedValue ? InputValidity.InputInvalid : inputValidity, outputValidity);
        }
        #endregion
    }
}
