using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>This adaptor intercepts text messages before the output display uses it, and limits its length to something that displays properly.
    /// For a list of alternative strings, the longest one that fits is chosen, or the shortest one if none fits.
    /// The chosen text is then shortened with PRIRORA.UtilsLib.StringHelperFunctions.Compact to the length limit.</summary>
    public class TextLengthLimit
    {
        readonly TextInputControl incomingControl;
        readonly LimitedTextFunction limitedFunction;
        readonly int maxCharacters;
        
        /// <summary>Define text length limiter over the top of the original definition of whatever function is inputting that text - replacing it.</summary>
        /// <param name="originalFunctionId">Original by (old) Id</param>
        /// <param name="limitedTextFunctionName">Name for the length limited version - this is output on processing</param>
        /// <param name="maxCharacters">Maximum length of text to allow out unchanged</param>
        public TextLengthLimit(FunctionId originalFunctionId,
                               string limitedTextFunctionName,
                               int maxCharacters)
            : this(
                  new FunctionId(limitedTextFunctionName, originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index),
                  new ControlId(limitedTextFunctionName + ".TextLengthLimitCtrl", originalFunctionId.Regularity, originalFunctionId.Regular, originalFunctionId.Index),
                  maxCharacters)
        {
            // This runs after the chained constructor has built incomingControl and
            // limitedFunction, so prepare or display data that arrives on assignment has somewhere
            // to go.
            Assigner.TheAssigner.AssignById(incomingControl, originalFunctionId);
        }

        /// <summary>Manual set up method, without assigning the control to an original function</summary>
        /// <param name="functionId">Provides the replacement function definition</param>
        /// <param name="controlId">Defines the control that receives the original text</param>
        /// <param name="maxCharacters">Maximum total characters to permit in the text</param>
        public TextLengthLimit(FunctionId functionId, ControlId controlId, int maxCharacters)
        {
            // maxCharacters is used both to choose from string lists and to compact the text. The
            // field is set before any text arrives.
            this.maxCharacters = maxCharacters;

            // This is the control that receives the original text
            incomingControl = new TextInputControl(controlId, this);

            // This is the function that outputs the limited text
            limitedFunction = new LimitedTextFunction(functionId);
        }

        static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(TextLengthLimit), SourceLevels.Warning);

        /// <summary>Id of the control that receives the original text</summary>
        public ControlId IncomingTextControl { get => incomingControl.Id; }

        /// <summary>Id of the function that outputs the length-limited text</summary>
        public FunctionId LengthLimitedFunctionId { get => limitedFunction.Id; }

        void IncomingPrepare(PrepareEventArgs e)
        {
            // All prepare data, including legends, is passed through unchanged to the limited
            // function.
            HelperFunctions.PassOnPrepareData(e, limitedFunction, true, true, true);
        }

        private void IncomingDisplay(ValueEventArgs value)
        {
            // An unsupported value type still sends an empty string, which clears the display
            // rather than leaving old text.
            string text = string.Empty;
            if (value is TextValueEventArgs textValueEventArgs)
            {
                text = textValueEventArgs.TxtValue ?? string.Empty;
            }
            else if (value is StringListValueEventArgs stringListValueEventArgs)
            {
                // Example with a limit of 5 and the list ["Microphone", "Mic", "Mic 1"]:
                // "Microphone" is kept at first as the shortest too long. "Mic" fits, so it
                // replaces it. "Mic 1" fits and is longer, so it is chosen. An empty list sends an
                // empty string.
                var foundFitting = false;
                var longestFitting = 0;
                var shortestTooLong = int.MaxValue;
                int length;
                foreach (string stringValue in stringListValueEventArgs.StringListValue)
                {
                    // A null entry in the list would throw here.
                    length = stringValue.Length;
                    if (length <= maxCharacters)
                    {
                        // For fitting strings of equal length, the first one wins, because the
                        // comparison is strict.
                        if (length > longestFitting)
                        {
                            text = stringValue;
                            longestFitting = length;
                            foundFitting = true;
                        }
                    }
                    else if (!foundFitting && length < shortestTooLong)
                    {
                        text = stringValue;
                        shortestTooLong = length;
                    }
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, "Received unsupported value type from control {0}: {1}", incomingControl.Id, value);
            }
            var limitedText = LimitText(text);
            limitedFunction.SendToDisplays(new TextValueEventArgs(limitedText));
        }

        string LimitText(string text)
        {
            return StringHelperFunctions.Compact(text, CompactMode.RemoveVowels, maxCharacters);
        }

        private class TextInputControl : AssignerControl
        {
            private readonly TextLengthLimit owner;
            
            public TextInputControl(ControlId controlId,
                TextLengthLimit textLengthLimit)
                : base(controlId)
            {
                owner = textLengthLimit;
            }

            public override void Prepare(PrepareEventArgs e)
            {
                owner.IncomingPrepare(e);
            }

            public override void Display(ValueEventArgs e)
            {
                owner.IncomingDisplay(e);
            }
        }

        private class LimitedTextFunction : AssignerFunction
        {
            public LimitedTextFunction(FunctionId functionId)
                : base(functionId, DisplayAs.DisplayAsString)
            {
            }

            // This function accepts no input, so any input received is ignored
            protected override internal void Input(ValueEventArgs e)
            {
            }
        }
    }
}
