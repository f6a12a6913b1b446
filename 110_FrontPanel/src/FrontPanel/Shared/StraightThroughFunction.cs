using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    /// <summary>
    /// One of the basic console building blocks - a function that passes values straight through to and from an event control.
    /// </summary>
    internal class StraightThroughFunction : AssignerFunction
    {
        #region Fields

        private readonly EventAssignerControl control;

        #endregion
        #region Construction and Destruction

        /// <summary>
        /// Constructor - wires the function to the given event control.
        /// </summary>
        public StraightThroughFunction(FunctionId functionId, EventAssignerControl control)
            : base(functionId, DisplayAs.StraightThrough, null, InputValidity.Valid, OutputValidity.Invalid)
        {
            this.control = control;
            control.PrepareChanged += OnControlPrepareChanged;
            control.DisplayChanged += OnControlDisplayChanged;
            control.ProcessDisconnectChanged += OnControlProcessDisconnect;
        }

        /// <summary>
        /// Constructor - wires the function to the given event control, using a function id matching the control's id.
        /// </summary>
        public StraightThroughFunction(EventAssignerControl control)
            : this(new FunctionId(control.Id.Name, control.Id.Regularity, control.Id.Regular, control.Id.Index), control)
        {
        }

        #endregion
        #region Prepare

        /// <summary>
        /// Shared default used until a real prepare event arrives; both validities are Invalid.
        /// Show detects it by reference, so it must stay a single shared instance.
        /// </summary>
        private static readonly PrepareEventArgs s_defaultPrepareData = new PrepareEventArgs {InputValid = InputValidity.Invalid, OutputValid = OutputValidity.Invalid};

        /// <summary>
        /// Copy any prepare data pertinent to this control.  Can be overridden safely by derived classes.
        /// </summary>
        protected override void CollatePrepareData()
        {
            // Only fills in the default when nothing has been received, so a cached prepare from
            // the control is never overwritten here.
            if (PrepareData == null) { PrepareData = s_defaultPrepareData; }
        }

        private void OnControlPrepareChanged(object sender, PrepareEventArgs e)
        {
            // The control's prepare data is cached as-is, then pushed to every assigned control so
            // their displays match the wired control.
            PrepareData = e;
            PrepareAllControls(PrepareDisplayAction.PrepareDisplay);
        }

        #endregion
        #region Control to Display

        private void OnControlDisplayChanged(object sender, ValueEventArgs e)
        {
            SendToDisplays(e);
        }

        #endregion

        #region Process Disconnect

        private void OnControlProcessDisconnect(object sender, EventArgs e)
        {
            ProcessDisconnectAllControls();
        }

        #endregion
        #region Input

        protected override void Input(ValueEventArgs e)
        {
            // Input from assigned controls goes straight out to the wired control, with no
            // conversion or validation.
            control.Send(e);
        }

        #endregion
        #region Show

        public override void Show(string preamble)
        {
            ShowAssignableFunction(preamble);

            // Marks whether the cached data is still the default, i.e. no prepare has come from
            // the control yet.
            Console.WriteLine("{0}Cached Prepare data{1}:", preamble, ReferenceEquals(PrepareData, s_defaultPrepareData) ? " (s_defaultPrepareData)" : string.Empty);
            Console.WriteLine("{0}  {1}", preamble, PrepareData);
        }

        #endregion
    }
}
