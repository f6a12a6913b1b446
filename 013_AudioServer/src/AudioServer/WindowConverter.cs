/*
 * Output select switch bound to a TemplateSerializer. It is a bool function that starts true, is
 * stored in snapshots under its solo bus block's section, and is not grouped. Hardware updates are
 * handed to that solo bus block together with the serializer's regular channel value.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Analogous to SwitchGenericAssignerFunction, but the enable/disable triggers are routed via a SoloControlProcessingBlock rather
    /// than relying on a mixture of generic groups and generic storage.
    /// </summary>
    internal class WindowConverter : BoolGenericFunction
    {
        private readonly TemplateSerializer outputToken;

        public WindowConverter(string nameToken,
                                AssignerRegularity reasonCount,
                                int syncObjectLength,
                                int activeKeywords,
                                TemplateSerializer activeNames)
            : base(logEnabled, false)
        {
            this.outputToken = activeNames;

            // The only legend is the index as invariant-culture text, so index 3 gives "3".
            this.SetFunctions(
                new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, new[] { activeKeywords.ToString(System.Globalization.CultureInfo.InvariantCulture) }, this),
                new SnapshotStorageGenericStorage(this, activeNames.SoloBusProcessingBlock.AutoSection),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Being static, it already holds True when the base constructor above receives it.
        /// </summary>
        private static readonly BoolValueEventArgs logEnabled = BoolValueEventArgs.True;
        private void DeployAssistant()
        { }
        protected override void UpdateHardware()
        {
            // The value is used only in this verbose trace. The call below does not receive it.
            OptionsEventArgs.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "SoloOutputSelectFunction: Update Hardware called with value {0}", this.CurrentBoolValue);

            this.outputToken.SoloBusProcessingBlock.RegisterOptions(this.outputToken.SoloChanRegular);
        }
    }
}
