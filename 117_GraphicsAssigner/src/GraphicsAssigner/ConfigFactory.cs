using System.Globalization;
using System.Windows.Input;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    /// <summary>
    /// Sets the input language
    /// </summary>
    public class ConfigFactory : Plugin
    {
        #region Private data

        #region Private read only data

        /// <summary>
        /// The input language manager.
        /// </summary>
        private readonly InputLanguageManager inputLanguageManager;

        /// <summary>
        ///Trace Switch for this class.
        ///</summary>
        private static readonly SeverityTraceSource traceSource = new 
        SeverityTraceSource("GraphicsAssigner.ConfigFactory", true);
        #endregion
        #endregion

        /// <summary>
        ///Initialises a new instance of the 
        /// <see cref="GraphicsAssigner.ConfigFactory"/> class.
        /// </summary>
        /// <param name="regularity">Regularity.</param>
        /// <param name="signalNumber">Signal number.</param>
        /// <param name="function">Function.</param>
        public ConfigFactory(AssignerRegularity regularity, int signalNumber,
                                int function) : base(new TextValueEventArgs("en-GB"))
        {
            // Create the paging function.
            MethodStack fg =
                new DialogList("KeyboardInputLanguage", regularity, signalNumber, function,
                               "KIL", this);

            // Create an icon to identify it.
            NodeSet im = new RegistryEventArgs(this);

            // Create a style for it.
            TeltanexDesigner fp = new DeploymentScope(this);

            // Register the paging function, icon and style.
            ReduceDatabase(fg, im, fp);

            // The manager is captured once at construction, so later updates all act on this same
            // instance.
            this.inputLanguageManager = InputLanguageManager.Current;
        }

        /// <summary>
        /// Update hardware on entering or leaving a use.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The current display string is taken as a culture name such as "en-GB"; a name that
            // is not a valid culture throws here and the trace below is skipped.
            this.inputLanguageManager.CurrentInputLanguage = 
                new CultureInfo(BatchBuildAssistant.ToDisplayString());

            // The language is read back after setting it, so the trace shows what the manager
            // actually holds.
            traceSource.TraceEvent
                (System.Diagnostics.TraceEventType.Information, 0, 
                 "Current Input Language is {0}", 
                 this.inputLanguageManager.CurrentInputLanguage.ToString());
        }
    }
}
