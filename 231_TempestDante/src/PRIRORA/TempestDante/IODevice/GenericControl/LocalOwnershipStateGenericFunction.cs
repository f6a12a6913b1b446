/*
 * Presents an OwnershipState parameter as a boolean generic control whose assigner legends follow
 * the parameter's current value. The base class receives a bool-to-OwnershipState converter, the
 * Unowned default and that default's legends. On every hardware update the base update runs first,
 * then the legends are replaced with those of CurrentEnumValue, and then ValueChanged is raised,
 * so subscribers see the new legends. CurrentEnumValue reads through the parameter controller
 * attached to this function.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.JalveVik.Ownership;
using TempestDante.IODevice.GenericControl;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
    public class LocalOwnershipStateGenericFunction: EnumParameterControlBoolGenericFunction<OwnershipState>
    {
        // Constants
        private const OwnershipState DefaultEnumValue = OwnershipState.Unowned;

        #region Construction and Initialization
        public LocalOwnershipStateGenericFunction(
            FunctionId functionId, 
            AutoSection autoSection, 
            Func<BoolGenericFunction, GenericStorage> buildStorage=null,
            Func<BoolGenericFunction, GenericGrouping> buildGrouping=null): 
            base(functionId, 
                OwnershipStateExtensions.ToDisplayStrings(DefaultEnumValue),
                autoSection,
                BoolToOwnershipStateConverter.Instance,
                DefaultEnumValue,
                buildStorage,
                buildGrouping)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// The parameter controller must already be set on this function and must implement
        /// IControlsParameter&lt;OwnershipState&gt;; otherwise the cast or the member access
        /// throws.
        /// </summary>
        private IControlsParameter<OwnershipState> ClearResource => (IControlsParameter<OwnershipState>)((IParameterControllerFunction)this).ParameterController;

        public OwnershipState CurrentEnumValue
        {
            get
            {
                OwnershipState current;
                var parameter = ClearResource.Parameter;
                // If no parameter is bound yet, the default Unowned is reported.
                if (parameter == null)
                {
                    return DefaultEnumValue;
                }

                // GetValue returning false means the parameter holds no value, so the default is
                // reported instead.
                if (!(parameter as Parameter<OwnershipState>).GetValue(out current))
                {
                    return DefaultEnumValue;
                }

                return current;
            }
        }

        #endregion

        #region Overrides of EnumParameterControlBoolGenericFunction<OwnershipState>
        protected override void UpdateHardware()
        {
            base.UpdateHardware();
            // Legends must be replaced before ValueChanged is raised so that handlers see the
            // matching legends.
            UpdateLegends();
            OnValueChanged();
        }
        #endregion

        private void UpdateLegends()
        {
            var assignerFunction = (AssignerFunction)GenericAssignerFunction;
            assignerFunction.ReplaceLegends(CurrentEnumValue.ToDisplayStrings(), true);
        }

        #region ValueChanged event
        public event EventHandler ValueChanged;
        protected virtual void OnValueChanged()
        {
            EventHandler handler = ValueChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
