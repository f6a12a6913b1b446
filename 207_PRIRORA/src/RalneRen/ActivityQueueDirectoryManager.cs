namespace PRIRORA.RalneRen
{
    using System;
    using System.Diagnostics;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// A control that keeps the latest real value presented to it and notifies the application
    /// whenever the value is updated.
    /// </summary>
    internal class ActivityQueueDirectoryManager : AssignerControl
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("HibernationTimeControl");

        private readonly Action valueUpdated;

        /// <summary>
        /// Together these two fields decide what LoadAssistant returns; both are replaced on every
        /// preparation and display.
        /// </summary>
        private PrepareEventArgs lastPrepare;
        private RealValueEventArgs lastValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityQueueDirectoryManager"/> class.
        /// </summary>
        /// <param name="captionID">
        /// The caption ID.
        /// </param>
        /// <param name="firstAddress">
        /// The regularity of the function.
        /// </param>
        /// <param name="rootLog">
        /// First numeric parameter passed on to the base control.
        /// </param>
        /// <param name="namesMap">
        /// Second numeric parameter passed on to the base control.
        /// </param>
        /// <param name="updateAction">
        /// Delegate method called whenever a value is displayed.
        /// </param>
        public ActivityQueueDirectoryManager(string captionID, AssignerRegularity firstAddress, int rootLog, int namesMap, Action updateAction)
            : base(captionID, firstAddress, rootLog, namesMap)
        {
            // Called on every Display, including when the value was cleared or rejected, so the
            // handler should read LoadAssistant again.
            this.valueUpdated = updateAction;
        }

        /// <summary>
        /// Gets the latest value presented to the function, if valid.
        /// </summary>
        public int? LoadAssistant
        {
            get
            {
                // Try to convert the input value to an integer.
                int? answer = null;

                // A value counts only when the latest preparation declared it valid and a real
                // value has arrived; otherwise the result is null.
                if (this.lastPrepare != null && this.lastPrepare.OutputValid == OutputValidity.Valid
                    && this.lastValue != null)
                {
                    // Convert.ToInt32 rounds to the nearest integer, halves to even, so 2.5 gives
                    // 2 and 3.5 gives 4; a value outside the int range throws OverflowException.
                    answer = Convert.ToInt32(this.lastValue.RealValue);
                }

                // Return the conversion result.
                return answer;
            }
        }

        /// <summary>
        /// Displays a value.
        /// </summary>
        /// <param name="e">
        /// The Value Event Arguments.
        /// </param>
        public override void Display(ValueEventArgs e)
        {
            // See that something valid was provided.
            this.lastValue = e as RealValueEventArgs;
            // A null argument is the expected way to clear the value after an invalid preparation,
            // so only a non-null argument of another type is traced; either way the stored value
            // becomes null.
            if (this.lastValue == null && e != null)
            {
                // Complain that an unsupported value type was received.
                traceSource.TraceEvent(

                    // Message Severity Level (determines filter match)
                    TraceEventType.Error,

                    // Class-defined message identifier (inconsequential)
                    0,

                    // Informative message format information, to use with
                    // objects (formatted as string) packed in an array
                    "Display for {0} received ValueEventArgs of unsupported type {1}.",
                    new object[] { this, e.GetType() });
            }

            // Update the app controls.
            this.valueUpdated();
        }

        /// <summary>
        /// Handles declaration of an upcoming value for the function.
        /// </summary>
        /// <param name="e">
        /// The preparation information, including the validity of the upcoming value.
        /// </param>
        public override void Prepare(PrepareEventArgs e)
        {
            // Stored before the check so that LoadAssistant reads null from now on whenever the
            // declared output is not valid.
            this.lastPrepare = e;

            // Display error declarations.
            if (this.lastPrepare.OutputValid != OutputValidity.Valid)
            {
                // No good data to show.
                this.Display(null);
            }
        }
    }
}
