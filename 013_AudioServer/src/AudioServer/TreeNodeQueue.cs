#region Using

using System;
using System.Diagnostics;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Implements a function that returns a string monitor source name
    /// </summary>
    internal class TreeNodeQueue : TextGenericFunction
    {
        #region Fields

        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("MonitorSectionExternalSourceLabelFunction", SourceLevels.Warning);

        /// <summary>
        /// The routed source container
        /// </summary>
        private readonly RoutedSourceNameLabeller _routedSourceNameLabeller;
        private readonly ProcessingBlock _processingBlock;
        private readonly int _sectionNumber;
        private readonly int _monitorSectionIndex;
        private readonly int _externalSourceIndex;
        private static readonly string[] _commonLegendFormats = new[] { "MonL" , "Mon Label" };

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeNodeQueue" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="sectionNumber">The section number.</param>
        /// <param name="externalSourceIndex">Index of the external source.</param>
        /// <param name="routedSourceNameLabeller">The routed source container.</param>
        /// <param name="processingBlock">The main monitor set.</param>
        /// <param name="monitorSectionIndex">Index of the main monitor.</param>
        public TreeNodeQueue(string name, AssignerRegularity regularity, int sectionNumber, int externalSourceIndex, 
            RoutedSourceNameLabeller routedSourceNameLabeller, ProcessingBlock processingBlock, int monitorSectionIndex = 0)
            : base(new TextValueEventArgs(string.Empty), false)
        {
            Logger.TraceEvent(TraceEventType.Verbose, 0, string.Format("Creating Function for {0}, {1}, {2}, {3}", name, regularity, sectionNumber, externalSourceIndex));

            _routedSourceNameLabeller = routedSourceNameLabeller;
            _processingBlock = processingBlock;
            _sectionNumber = sectionNumber;
            _monitorSectionIndex = monitorSectionIndex;
            // The stored index is one greater than the constructor argument, so an argument of 0
            // reaches the monitor calls as 1; the assigner below still gets the unshifted value.
            _externalSourceIndex = externalSourceIndex + 1;

            SetFunctions(new WindowStack(name, regularity, sectionNumber, externalSourceIndex,  _commonLegendFormats, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
                         new NoGenericGrouping(this));
            // The handler is attached and never detached here, so the labeller keeps this function
            // alive for as long as the labeller itself lives.
            routedSourceNameLabeller.RoutedSourceNameChanged += RefreshRoutedSourceName;
        }

        #region Public Methods and Operators

        /// <summary>
        /// Gets the source name label.
        /// </summary>
        /// <returns>
        /// The string
        /// </returns>
        public string ProcessXmlFile()
        {
            Logger.TraceEvent(TraceEventType.Verbose, 0, "GetSourceNameLabel");
            // An empty or whitespace text value falls back to the routed source name instead of
            // being returned as it is.
            return GetSourceLabelFromDisplayValue(CurrentTextValue);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handles the RoutedSourceNameChanged event of the _routedSourceNameLabeller object.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void RefreshRoutedSourceName(object sender, EventArgs e)
        {
            Logger.TraceEvent(TraceEventType.Verbose, 0, "RoutedSourceNameChanged - " + CurrentTextValue.TxtValue);

            //If there is no value in the text string refresh to show the routed name
            if (string.IsNullOrWhiteSpace(CurrentTextValue.TxtValue))
            {
                RefreshAssignerFunction();
            }
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            Logger.TraceEvent(TraceEventType.Verbose, 0, string.Format("UpdateHardware update monitor source name for monitor {0} source {1}", _sectionNumber, _externalSourceIndex));

            // Only the two processing block types tested below are updated; any other type falls
            // through to the warning and nothing is sent.
            var mainMon = _processingBlock as BitmapInfo;
            if (mainMon != null)
            {
                Logger.TraceEvent(TraceEventType.Verbose, 0, string.Format("Updating main monitor from external source number {0}", _monitorSectionIndex));
                // The main monitor path passes both the monitor section index and the shifted
                // source index; the studio path passes only the source index.
                mainMon.SaveDisk(_monitorSectionIndex, _externalSourceIndex);
                return;
            }

            var studioMon = _processingBlock as GroupResolver;
            if (studioMon != null)
            {
                Logger.TraceEvent(TraceEventType.Verbose, 0, "Updating studio monitor");
                studioMon.PublishAspect(_externalSourceIndex);
                return;
            }
            
            Logger.TraceEvent(TraceEventType.Warning, 0, string.Format("Unable to update monitor source name for monitor {0} source {1}", _sectionNumber, _externalSourceIndex));
        }

        /// <summary>
        /// Gets the name of the routed.
        /// </summary>
        /// <returns></returns>
        private string GetRoutedName()
        {
            Logger.TraceEvent(TraceEventType.Verbose, 0, "GetRoutedName");
            // A missing labeller gives an empty string, so a blank label with no labeller shows
            // nothing.
            return _routedSourceNameLabeller != null ? _routedSourceNameLabeller.GetRoutedSourceName() : string.Empty;
        }

        /// <summary>
        /// Gets the source label from display value.
        /// </summary>
        /// <param name="displayValue">The display value.</param>
        /// <returns></returns>
        protected string GetSourceLabelFromDisplayValue(ValueEventArgs displayValue)
        {
            Logger.TraceEvent(TraceEventType.Verbose, 0, "GetSourceLabelFromDisplayValue");
            var textValue = displayValue as TextValueEventArgs;
            // A display value that is not text, or holds only whitespace, is treated as unset.
            if (textValue != null && !string.IsNullOrWhiteSpace(textValue.TxtValue))
            {
                Logger.TraceEvent(TraceEventType.Verbose, 0, "     Returning " + textValue.TxtValue);
                return textValue.TxtValue;
            }

            Logger.TraceEvent(TraceEventType.Verbose, 0, "     Returning the routed name");
            return GetRoutedName();
        }

        #endregion

        #region Nested type: WindowStack

        private sealed class WindowStack : TextGenericAssignerFunction
        {
            // The x function properties
            private readonly TreeNodeQueue _textFunction;

            public WindowStack(string fullName, AssignerRegularity regularity, int sectionNumber, int externalSourceIndex, string[] legendFormats, TextGenericFunction xFunction)
                : base(fullName, regularity, sectionNumber, externalSourceIndex, legendFormats, xFunction)
            {
                // This cast yields null for any function other than a TreeNodeQueue, and
                // ConvertToOutput would then throw, so the owner passed in must always be one.
                _textFunction = xFunction as TreeNodeQueue;
            }

            public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
            {
                // Outputs always carry the resolved label, so displays show the routed name
                // whenever the typed text is blank.
                return new TextValueEventArgs(_textFunction.GetSourceLabelFromDisplayValue(currentDisplayVal));
            }
        }

        #endregion
    }
}
