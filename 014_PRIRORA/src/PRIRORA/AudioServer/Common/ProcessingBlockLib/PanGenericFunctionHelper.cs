/*
 * Ties one pan function to its pan section and parameter, and tracks whether the function is
 * enabled. Construction registers the helper with the section, and hardware updates become section
 * updates for the parameter. A function counts as enabled when its own parameter is enabled or
 * when the parameter of any panning slave in its master/slave grouping is enabled. Changing a
 * parameter's state re-evaluates the function itself and then each panning master; each evaluation
 * stores the result, notifies the function and sets its validity.
 */
namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    using UtilsLib;

    using AudioUtils;

    using PRIRORA.DisplayUtils;

    using GenericFunctionLib;

    using NetworkTypes;

    using Severity;

    using Options;
    using System.Linq;

    public class PanGenericFunctionHelper
    {
        private readonly PanSection panSection;
        private readonly PanParameter panParameter;
        private readonly IPanningGenericFunction panningGenericFunction;

        /// <summary>
        /// Set only by SetParameterEnabled, and false until then.
        /// </summary>
        private bool parameterEnabled = false;
        /// <summary>
        /// Starts true, so the function counts as enabled until its first evaluation, triggered
        /// either by its own SetParameterEnabled or by one of its slaves.
        /// </summary>
        private bool functionEnabled = true;

        public PanGenericFunctionHelper(PanSection panSection, IPanningGenericFunction panGenericFunction, PanParameter panParameter)
        {
            PriroraAssert.Assert(panSection != null);
            PriroraAssert.Assert(panGenericFunction != null);

            this.panSection = panSection;
            this.panParameter = panParameter;
            this.panningGenericFunction = panGenericFunction;

            // Runs inside the pan function's base constructor, so the section holds the function
            // before its assigner, storage and grouping are set.
            panSection.RegisterPanningFunction(this);
        }

        public PanSection PanSection
        {
            get { return panSection; }
        }

        public PanParameter PanParameter
        {
            get { return panParameter; }
        }

        public IPanningGenericFunction PanningGenericFunction
        {
            get { return panningGenericFunction; }
        }

        public GenericFunction GenericFunction
        {
            get { return PanningGenericFunction.AsGenericFunction; }
        }

        public bool FunctionEnabled
        {
            get { return functionEnabled; }
        }

        public void HandleUpdateHardware()
        {
            PanSection.UpdatePanFunction(PanParameter);
        }

        /// <summary>
        /// The order matters: this function is re-evaluated first, then its masters, which read
        /// this helper's new flag. For example, when a slave's parameter is enabled under a master
        /// whose own parameter is disabled, the slave becomes enabled, and then the master does
        /// too.
        /// </summary>
        public void SetParameterEnabled(bool enabled)
        {
            parameterEnabled = enabled;

            HandleMasterStateChanged();
            HandleSlaveStateChanged();
        }

        private void HandleRealMasterStateChanged(bool value)
        {
            functionEnabled = value;

            PanningGenericFunction.UpdateOnEnableChanged(value);

            GenericFunctionValidityApplier.SetValidity(GenericFunction, value);
        }

        private void HandleMasterStateChanged()
        {
            var isEnabled = parameterEnabled;

            var grouping = GenericFunction.GenericGrouping as MasterSlaveGenericGrouping;
            if (grouping != null)
            {
                // Only slaves that are panning functions count, and their raw parameter flags are
                // read rather than their derived enabled state.
                isEnabled |= grouping.GetSlaveFunctions().OfType<IPanningGenericFunction>().Any(x => x.PanFunctionHelper.parameterEnabled);
            }

            HandleRealMasterStateChanged(isEnabled);
        }

        private void HandleSlaveStateChanged()
        {
            var masterSlaveGroup = GenericFunction.GenericGrouping as MasterSlaveGenericGrouping;
            if (masterSlaveGroup != null)
            {
                // Masters that are not panning functions are skipped by the null-conditional call.
                foreach (var function in masterSlaveGroup.GetMasterFunctions())
                {
                    (function as IPanningGenericFunction)?.PanFunctionHelper.HandleMasterStateChanged();
                }
            }
        }
    }
}
