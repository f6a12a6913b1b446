/*
 * Keeps a fixed-length text block received from the DAW and shows it on the surface. Each DAW
 * string is written into the block at an offset that subclasses may choose per message, and it
 * overwrites only its own span. The block is then sent to the displays, with trailing spaces
 * optionally removed. The block starts as spaces of the label length and is reset to that; this
 * function only receives from the DAW.
 */
namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    public class LabelDawAssignerFunction : DawAssignerFunction
    {
        public LabelDawAssignerFunction(PRIRORA.NetworkTypes.FunctionId functionId, string[] legends,
            DawControlMessage dawControlMessage, int labelLength,
            PRIRORA.NetworkTypes.DisplayAs displayAs = PRIRORA.NetworkTypes.DisplayAs.DisplayAsString,
            bool stripTrailingSpaces = false)
            : base(functionId, legends, displayAs, dawControlMessage, s_sendsToDaw, s_receivesFromDaw)
        {
            m_labelLength = labelLength;
            m_stripTrailingSpaces = stripTrailingSpaces;

            ResetText();
        }
		
        private static readonly string s_defaultText = string.Empty;
		/// <summary>
		/// Protected so that subclasses registering extra messages can give them the same
		/// directions.
		/// </summary>
		protected static readonly bool s_sendsToDaw = false;
		protected static readonly bool s_receivesFromDaw = true;
        
        private string CurrentText { get { return m_currentText; } set { m_currentText = value; } }

        private void ResetText()
        {
            CurrentText = new string(' ', m_labelLength);
        }

        /// <summary>
        /// Reinitialises the assignable control to its default value.
        /// This is used if we go off-line. Default values must be min / centre as appropriate.
        /// Any button to off, knobs to min / centre, meters to min or -inf as appropriate etc.
        /// </summary>
        public override void ResetToDefaultValue()
        {
            ResetText();

            base.ResetToDefaultValue();

        }

        /// <summary>
        /// The default shown is an empty string, not the space-filled block that ResetText stores.
        /// </summary>
        protected override PRIRORA.NetworkTypes.ValueEventArgs GetDefaultValue()
        {
            return GetDisplayValue(s_defaultText);
        }

        /// <summary>
        /// Gives the offset of the first character a message writes; the base writes every message
        /// from the start of the block.
        /// </summary>
        protected virtual int GetStringWriteIndexForMessage(DawControlMessage dawControlMessage)
        {
            return 0;
        }

        protected override void ProcessDawInput(DawControlMessage dawControlMessage, DawControlValue valueToProcess)
        {
            StringDawControlValue stringDawControlValue = valueToProcess as StringDawControlValue;

            if (stringDawControlValue != null)
            {
                string receivedText = stringDawControlValue.Value;
                int receivedLength = receivedText.Length;
                string oldTextBlock = CurrentText;

                int oldTextBlockLength = oldTextBlock.Length;
                int startIndexOfStringUpdate = GetStringWriteIndexForMessage(dawControlMessage);

                // The block must stay exactly m_labelLength long. If it does not, the error is
                // traced, this update is dropped, and the block is reset to spaces, which are
                // still displayed.
                if (oldTextBlockLength == m_labelLength)
                {
                    System.Text.StringBuilder textBuilder = new System.Text.StringBuilder();

                    // Splices the kept prefix, the received text and the remaining suffix. For a
                    // length of 8, block ABCDEFGH, offset 2 and text xy, the result is ABxyEFGH.
                    if (startIndexOfStringUpdate > 0)
                    {
                        textBuilder.Append(oldTextBlock.Substring(0, System.Math.Min(startIndexOfStringUpdate, oldTextBlockLength)));
                    }
                    textBuilder.Append(receivedText);

                    // The suffix is kept only when the new text ends inside the block, so the
                    // built text is never shorter than the label length. With offset 6 and text
                    // xyz, it becomes ABCDEFxyz and is cut back to ABCDEFxy.
                    if (startIndexOfStringUpdate + receivedLength < oldTextBlockLength)
                    {
                        textBuilder.Append(oldTextBlock.Substring(startIndexOfStringUpdate + receivedLength));
                    }

                    // Truncate if we've overflowed our max string length.
                    CurrentText = textBuilder.ToString(0, m_labelLength);
                }
                else
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ProcessDawInput found current text length {0} but should be {1} for {2}.",
                        oldTextBlock.Length, m_labelLength, this);
                    ResetText();
                }

                string displayString = m_stripTrailingSpaces ?
                    CurrentText.TrimEnd(s_trimChars) :
                    CurrentText;
                
                SendToDisplays(GetDisplayValue(displayString));
                
            }
            else
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "LabelDawAssignerFunction.ProcessDawInput received input of unsupported type {0}.", valueToProcess.GetType());
            }
        }

        /// <summary>
        /// Subclasses may override this to wrap the text in another value type. Both the default
        /// value and every DAW update pass through here.
        /// </summary>
        protected virtual PRIRORA.NetworkTypes.ValueEventArgs GetDisplayValue(string displayString)
        {
            return new PRIRORA.NetworkTypes.TextValueEventArgs(displayString);
        }

        private string m_currentText;
        private readonly int m_labelLength;
        private readonly bool m_stripTrailingSpaces;

        #region Const Helpers
        
        /// <summary>
        /// Only spaces are trimmed; other whitespace stays.
        /// </summary>
        private readonly static char[] s_trimChars = new[] { ' ' };

        #endregion
    }
}
