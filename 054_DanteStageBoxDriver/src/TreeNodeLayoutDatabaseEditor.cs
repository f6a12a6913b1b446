namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;

    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.TempestDante.IODevice.Control;

    /// <summary>
    /// Extensions for registering analogue gain conditioning with input channels.
    /// </summary>
    internal static class TreeNodeLayoutDatabaseEditor
    {
        /// <summary>
        /// Registers the gain conditioning parameters of the provider with the inputs.
        /// </summary>
        /// <param name="inputs">
        /// The inputs.
        /// </param>
        /// <param name="provider">
        /// The provider.
        /// </param>
        public static void RegisterTreeNode(this IEnumerable<ResourceEditorDatabaseEditor> inputs, IProvidesAnalogueGainConditioning provider)
        {
            // Every input receives the same provider, so all channels share one auto pad switch
            // and one operating level; an empty sequence registers nothing.
            foreach (var input in inputs)
            {
                // Each input is given the shared auto pad switch before its gain adjustments are
                // configured from the same provider.
                input.NavigateConditionAndExtractControl(provider.AutoPadEnable);

                foreach (var gainAdjustment in input.DetachCommandAndExtractControl)
                {
                    // OperatingLevel is read here for every gain adjustment, so a provider whose
                    // OperatingLevel throws NotSupportedException fails at this call once any
                    // input yields an adjustment.
                    gainAdjustment.ConfigureDeviceGainRangeModifiers(provider.AutoPadEnable, provider.OperatingLevel);
                }
            }
        }
    }
}
