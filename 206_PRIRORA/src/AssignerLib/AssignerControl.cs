using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Provides a display for a system controlled value
    /// </summary>
    public abstract class AssignerControl : AssignableControl
    {
        /// <summary>
        /// Receives every message whose exact runtime type has no entry in m_SpecificDisplays; may
        /// stay null, in which case such messages are dropped.
        /// </summary>
        private IUserMessageDisplay m_DefaultDisplay;
        /// <summary>
        /// Created lazily on the first AddSpecificMessageDisplay, so null means no specific
        /// displays have been added.
        /// </summary>
        private Dictionary<Type, IUserMessageDisplay> m_SpecificDisplays;
        /// <summary>
        /// Copied into each new control's default display at construction, so changing it affects
        /// only controls created afterwards.
        /// </summary>
        private static IUserMessageDisplay s_DefaultCreationDisplay;

        #region Construction
        /// <summary>
        /// Sets the controlID as specified (an ID will be assigned). Registers itself with the assigner for display as unconnected.
        /// </summary>
        /// <param name="name">The name for this control</param>
        /// <param name="regularity">The type of control (configuration generates some common types)</param>
        /// <param name="regular">The regular number for this control</param>
        /// <param name="index">Some control types have an index to allow groups for a device ie. separate inputs</param>
        protected AssignerControl(string name, AssignerRegularity regularity, int regular, int index = 0)
            : this(new ControlId(name, regularity, regular, index))
        {
        }

        /// <summary>
        /// Sets the controlID as specified (an ID should have been assigned by the Assigner's ResourceDatabase). Registers itself with the assigner for display as unconnected.
        /// </summary>
        /// <param name="controlId">The control ID from the Assigner's TheDatabase, which is determined from configuration</param>
        protected AssignerControl(ControlId controlId)
                : base(controlId)
        {
            // Runs in the base constructor, before any derived constructor body, so derived fields
            // are not yet set when the assigner first sees this control.
            Assigner.TheAssigner.DisconnectOptions(this);
            m_DefaultDisplay = s_DefaultCreationDisplay;
        }

        private static readonly SeverityTraceSource s_TraceError =
            new SeverityTraceSource("AssignerControl", SourceLevels.Warning);

        /// <summary>
        /// Call prior to destroying this object to break attachments to the assigner so that it can be garbage collected
        /// </summary>
        public void PrepareForDestroy()
        {
            // Both steps detach the control from the assigner; without them the assigner keeps a
            // reference and the control is never collected.
            DisableDialog();
            Assigner.TheAssigner.UncheckEmulator(this);
        }

        #endregion
        #region Interface
        /// <summary>
        /// Respond to a user message (from AssignerControl) by displaying it 
        /// </summary>
        /// <param name="m">the user message</param>
		public override void DisplayMessage(MsgEventArgs m)
		{
            s_TraceError.TraceEvent(TraceEventType.Information, 0,
                                   "I want to display message \"{0}\"", m.Message);
            IUserMessageDisplay messageDisplay;
            // The lookup uses the exact runtime type of the message, so a derived message type
            // does not match a display registered for its base type.
            if (m_SpecificDisplays != null &&
                m_SpecificDisplays.TryGetValue(m.GetType(), out messageDisplay))
            {
                messageDisplay.DisplayUserMessage(m);
            }
            else if (m_DefaultDisplay != null)
            {
                m_DefaultDisplay.DisplayUserMessage(m);
            }
        }

        /// <summary>
        /// Respond to an all-user message (from AssignerControl) by displaying it
        /// </summary>
        /// <param name="m">the user message</param>
        public override void AllDisplayMessage(MsgEventArgs m)
        {
            // All-user messages take the same route as messages for this control alone.
            DisplayMessage(m);
        }

        /// <summary>
        /// Provides a default for messages not covered by AddSpecificDisplay, from the Assigner Control's base constructor
        /// </summary>
        /// <param name="display">The intended destination for messages from the assigner about this control</param>
        public void SetDefaultMessageDisplay(IUserMessageDisplay display)
        {
            m_DefaultDisplay = display;
        }

        /// <summary>
        /// Provides a default for all messages not covered by AddSpecificDisplay, from the Assigner Control's base constructor
        /// </summary>
        /// <param name="display">The intended destination for messages from the assigner about this control</param>
        public static void SetDefaultDefaultMessageDisplay(IUserMessageDisplay display)
        {
            // Only controls constructed after this call pick up the new display; existing controls
            // keep the one they were created with.
            s_DefaultCreationDisplay = display;
        }

        /// <summary>
        /// Provides a message handler for messages from AssignerControl of a specific type
        /// </summary>
        /// <param name="messageType">The type of message</param>
        /// <param name="disp">An IUserMessageDisplay to provide some feedback to the user about the state of the communications to the assigner</param>
        public void AddSpecificMessageDisplay(Type messageType, IUserMessageDisplay disp)
        {
			// The dictionary is created on first use so that controls without specific displays
			// carry none.
			if (m_SpecificDisplays == null)
			{
				m_SpecificDisplays = new Dictionary<Type, IUserMessageDisplay>();
			}
			// Dictionary.Add throws ArgumentException if this message type already has a display,
			// so each type can be registered only once per control.
			m_SpecificDisplays.Add(messageType, disp);
        }

        /// <summary>
        /// Dump an info text representation of this to the console
        /// </summary>
        /// <param name="preamble">a prefix to the output</param>
		public override void Show(string preamble)
		{
			base.Show(preamble);
			Console.WriteLine("{0}Default message display: {1}", preamble, m_DefaultDisplay);
			if (m_SpecificDisplays == null)
			{
				Console.WriteLine("{0}No specific message displays.", preamble);
			}
			else
			{
				Console.WriteLine("{0}Specific message displays:", preamble);
				foreach (KeyValuePair<Type, IUserMessageDisplay> kv in m_SpecificDisplays)
				{
					Console.WriteLine("{0}  {1}: {2}", preamble, kv.Key, kv.Value);
				}
			}

		}
		#endregion
	}
}
