/*
 * Provides pass-through functions. A StraightThroughFunction relays the values it receives to an
 * EventAssignerControl. It also relays that control's prepare, display and disconnect events back
 * to the controls assigned to the function. StraightThroughFunctionControlPair builds such a
 * function with a newly named control. Two of its constructors also assign that control to an
 * existing function, so the new function mirrors it.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Assigner function that simply passes on its input, unchanged, to its
    /// associated control. The function does pass on its prepare and display
    /// values to connected controls, however so it's useful for building to
    /// the assigner to replace other functions as controls are added.
    /// </summary>
    public class StraightThroughFunction : AssignerFunction
    {
        private readonly EventAssignerControl m_control;
        /// <summary>
        /// One shared instance marks prepare data that has not yet been received, and Show
        /// recognises it by reference.
        /// </summary>
        private static readonly PrepareEventArgs s_defaultPrepareData
            = new PrepareEventArgs() { InputValid = InputValidity.Invalid, OutputValid = OutputValidity.Invalid };


        public StraightThroughFunction(FunctionId functionId, EventAssignerControl control)
            : base(functionId, DisplayAs.NotAControl, null, InputValidity.Valid, OutputValidity.Invalid, DisplayUnits.None, LedColourType.Grey)
        {
            m_control = control;

            // These subscriptions are not removed anywhere in this class, so the function stays
            // tied to this control.
            control.PrepareChanged += RebuildPage;
            control.DisplayChanged += SearchDrive;
            control.ProcessDisconnectChanged += Clear;
        }


        /// <summary>
        /// The function id copies the control's name, regularity, regular and index.
        /// </summary>
        public StraightThroughFunction(EventAssignerControl control)
            : this(new FunctionId(control.Id.Name, control.Id.Regularity, control.Id.Regular, control.Id.Index), control)
        { }


        /// <summary>
        /// Creates a control with the same name and position as the function.
        /// </summary>
        public StraightThroughFunction(FunctionId functionId)
            : this(functionId, new EventAssignerControl(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index))
        { }





        protected ControlId ControlId
        {
            get
            {
                return m_control.Id;
            }
        }


        protected override void CollatePrepareData()
        {
            // Until the control has reported prepare data, both input and output are reported
            // invalid.
            if (PrepareData == null)
            {
                PrepareData = s_defaultPrepareData;
            }
        }


        private void RebuildPage(object o, PrepareEventArgs e)
        {
            // The incoming data replaces the cache. If e is null the cache is cleared, and
            // CollatePrepareData then falls back to the default.
            PrepareData = e;

            PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
        }

        private void SearchDrive(object o, ValueEventArgs e)
        {
            SendToDisplays(e);
        }

        private void Clear(object o, EventArgs e)
        {
            // On disconnect, the assigned controls are disconnected as well, and the last
            // displayed value is dropped without being resent.
            ProcessDisconnectAllControls();
            ClearLastDisplayedValueWithoutSending();
        }

        protected override internal void Input(ValueEventArgs e)
        {
            m_control.Send(e);
        }


        public override void Show(string preamble)
        {
            ShowAssignableFunction(preamble);

            Console.WriteLine("{0}Cached Prepare data{1}:", preamble, (PrepareData == s_defaultPrepareData ? " (s_defaultPrepareData)" : string.Empty));
            Console.WriteLine("{0}  {1}", preamble, PrepareData);
        }
    }






    public class StraightThroughFunctionControlPair
    {
        private readonly EventAssignerControl m_control;
        private readonly AssignerFunction m_function;


        /// <summary>
        /// This overload does not assign the control to anything. The caller must do that if the
        /// function should mirror another.
        /// </summary>
        public StraightThroughFunctionControlPair(FunctionId functionId, ControlId controlId)
        {
            m_control = new EventAssignerControl(controlId);
            m_function = new StraightThroughFunction(functionId, m_control);
        }


        public StraightThroughFunctionControlPair(FunctionId functionId, FunctionId originalFunctionId)
            : this(functionId, new ControlId(functionId.Name + "_control", functionId.Regularity, functionId.Regular, functionId.Index))
        {
            Assigner.TheAssigner.AssignById(m_control, originalFunctionId);
        }
        
        public StraightThroughFunctionControlPair(FunctionId functionId, NetworkFunctionId originalFunctionId)
            : this(functionId, new ControlId(functionId.Name + "_control", functionId.Regularity, functionId.Regular, functionId.Index))
        {
            // The location from the network id is passed so the original function is looked up
            // where it lives.
            Assigner.TheAssigner.AssignById(m_control, originalFunctionId, originalFunctionId.Location);
        }
        

        public FunctionId FunctionId
        {
            get
            {
                return m_function.Id;
            }
        }

        public ControlId ControlId
        {
            get
            {
                return m_control.Id;
            }
        }
    }
}
