using System;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.ClientServices.Points;

namespace AudioServer
{
    /// <summary>
    /// This class implements a text box for editing the long name held by its owning generic function.  It simply takes the name supplied by the GUI and
    /// passes it on as an operator-entered name.
    /// </summary>
    internal class SelectionDesigner : GenericAssignerFunction
    {
        /// <summary>
        /// A reference to the generic function that owns this one.
        /// </summary>
        private readonly PaneDictionary m_owner;

        /// <summary>
        /// Constructor - see base class.
        /// </summary>
        /// <param name="name">The Parameter name.</param>
        /// <param name="regularity">Controls which granularity a display will use to pick up control points - system-wide control points, per-block control points, etc.</param>
        /// <param name="index">Integer to differentiate this GenericAssignerFunction from others of the same granularity.</param>
        /// <param name="talkbackIndex">Controls which granularity talkback commands from the control surface will allocate a hardware control to this AssignerStorageFunction at.</param>
        /// <param name="legends">Array containing all the legends that will be shown in all 5 places GUI needs to ask for them.</param>
        /// <param name="owner">The generic function that we are linked to.</param>
        public SelectionDesigner(string name, AssignerRegularity regularity, int index, int talkbackIndex, string[] legends, PaneDictionary owner)
            : base(name, regularity, index, talkbackIndex, DisplayAs.TextBox, legends, owner, DisplayUnits.LineInputLevel)
        {
            // The owner is kept so that ConvertToOutput can fall back to its FreeCommand when no
            // edited name is present.
            this.m_owner = owner;
        }

        /// <summary>
        /// See AssignerFunction.AssignerAction for full documentation.
        /// 
        /// Process the text data from the GUI.  Currently there are 2 situations in which this handler may be called: the user presses enter, or the GUI has a timer to send this
        /// message after it has been idle for some number of milliseconds since the user typed text.
        /// </summary>
        /// <param name="currentDisplayValue">The full-resolution unscaled value as perceived by the user.</param>
        /// <param name="currentUngroupedValue">The display value without the grouping applied; usually only needed/valid for compound generic functions.</param>
        /// <param name="linkedRawInputVal">The hardware-state value associated with <c>this</c> AssignerFunction; in this case the linked string.</param>
        /// <param name="ignoreAction"><c>True</c>to silently discard the incoming data; <c>false</c>otherwise.</param>
        /// <returns>A ValueEventArgs which is suitable to run through ConvertToDsp.</returns>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            // Only text input is acted on. Any other value type is discarded by setting
            // ignoreAction and returning the owner's shared default.
            TextValueEventArgs textArgs = linkedRawInputVal as TextValueEventArgs;
            if (textArgs != null)
            {
                ignoreAction = false;
                // An empty or null entry returns the owner's shared default instead of a name, so
                // an empty text box is never stored as an operator-entered name.
                if (string.IsNullOrEmpty(textArgs.TxtValue))
                {
                    return PaneDictionary.lastPathAndcurrentKeywords;
                }
                // Non-empty text is passed on unchanged as an operator-entered name, with no
                // trimming or length limit applied here.
                return new NameValueEventArgs(NameEditStatus.OperatorEnteredName, textArgs.TxtValue);
            }

            ignoreAction = true;
            return PaneDictionary.lastPathAndcurrentKeywords;
        }

        /// <summary>
        /// See GenericAssignerFunction.ConvertToOutput for full documentation.  Convert the "value to remember" - the displayable long name - into a value to send to the GUI.
        /// </summary>
        /// <param name="currentDisplayVal">A NameValueEventArgs object that we will convert into a TextValueEventArgs object to send to the GUI.</param>
        /// <param name="currentUngroupedVal">This will be null (not a compound GenericAssignerFunction).</param>
        /// <param name="currentVal">This will be ignored.</param>
        /// <returns>An appropriate type to show to the GUI.</returns>
        public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
        {
            NameValueEventArgs nameArgs = currentDisplayVal as NameValueEventArgs;
            if (nameArgs != null)
            {
                // A name whose status is DontCare has not been set, so the owner's FreeCommand is
                // shown in its place.
                if (nameArgs.LongNameEditStatus != NameEditStatus.DontCare)
                {
                    return new TextValueEventArgs(nameArgs.LongName);
                }
                else
                {
                    return new TextValueEventArgs(m_owner.FreeCommand);
                }
            }
            else
            {
                // Anything that is not a name value shows as an empty text box, not as an error.
                return new TextValueEventArgs(string.Empty);
            }
        }
    }
}
