/*
 * Turns switch events into real values: on construction it builds an inner control and an inner
 * real function from the same switch function id, but only the control is assigned to that id.
 * When the control's Display receives a switch value, the adaptor's SetSwitchState maps On or
 * Raise to Delta and any other event to 0.0. The real function then sends that value to its
 * displays. Prepare data arriving at the control is relayed to the real function.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkServiceManager;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.Utils;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;

namespace PRIRORA.AssignerLib.Adaptors
{
  namespace RealToDeltaSwitch
  {
    /// <summary>
    /// Connects a SwitchControl to an RealFunction.
    /// <para>When the SwitchControl receives a switch value it sends the Delta
    /// to the RealFunction if the switch is on or raised, otherwise 0.</para>
    /// </summary>
    public class RealToDeltaSwitch
    {
      #region Configuration

      /// <summary>
      /// Holds a back reference to this adaptor so that its Display can call the private
      /// SetSwitchState.
      /// </summary>
      private readonly SwitchControl switchControl;

        private readonly RealFunction realFunction;

        /// <summary>
        /// Defaults to 0.0, so until Delta is set, On and Raise also send 0.
        /// </summary>
        private double delta;

        public RealToDeltaSwitch(FunctionId switchFunctionId, string realFunctionName, string[] realFunctionLegends, AssignerFunctionLocation realFunctionLocation = AssignerFunctionLocation.Here)
      {
        // The control name is derived from the real function name; for example, "Heater" gives
        // "HeaterRealToDeltaSwitchControl".
        string SWitchControlName=realFunctionName+"RealToDeltaSwitchControl";
        switchControl=new SwitchControl(SWitchControlName, switchFunctionId.Regularity, switchFunctionId.Regular, switchFunctionId.Index, this);
        // Both inner objects receive this adaptor so they can reach its private members. The real
        // function shares the control's regularity, regular and index.
        realFunction=new RealFunction(realFunctionName, switchFunctionId.Regularity, switchFunctionId.Regular, switchFunctionId.Index, realFunctionLegends, this);

        // realFunctionLocation applies only to assigning the control; the real function is not
        // assigned here.
        Assigner.TheAssigner.AssignById(switchControl, switchFunctionId, realFunctionLocation);
      }

      /// <summary>
      /// Shared by both nested classes for error reporting.
      /// </summary>
      public static SeverityTraceSource m_trace = new SeverityTraceSource("RealToDeltaSwitch", true);

      #endregion Configuration

      #region Core function executes switching event

      /// <summary>
      /// Value sent to the RealFunction when the switch is on or raised.
      /// </summary>
      public double Delta
      {
        get { return this.delta; }
        set { this.delta = value; }
      }

      /// <summary>
      /// Sends the real value for the switch event to the RealFunction.
      /// </summary>
      private void SetSwitchState(SwitchEventType switchEvent)
      {
        // For example, with Delta 2.5, On or Raise sends 2.5, while Off or any other event sends
        // 0.0.
        double value = ( switchEvent.Equals( SwitchEventType.On ) || switchEvent.Equals( SwitchEventType.Raise ) ) ? Delta : 0.0;
        realFunction.SetRealState( new RealValueEventArgs( value ) );
      }
      #endregion Core function executes switching event

      #region The SwitchControl gets its switch value from the core and forwards them as real values to the Function

      protected class SwitchControl : AssignerControl
      {
        public SwitchControl(string controlName, PRIRORA.NetworkTypes.AssignerRegularity controlRegularity, int controlRegular, int controlIndex,
          RealToDeltaSwitch adaptor) : base(controlName, controlRegularity, controlRegular, controlIndex)
        {
          owner = adaptor;
        }

        private RealToDeltaSwitch owner;

        public override void Display(ValueEventArgs e)
        {
          // Only SwitchValueEventArgs carry a switch value. Any other argument type is logged as
          // an error and returns without touching the real function.
          SwitchValueEventArgs arg = e as SwitchValueEventArgs;
          if (arg == null)
          {
            m_trace.TraceEvent( TraceEventType.Error, 0, "RealToDeltaSwitch.Control Display() called but ValueEventArgs ({0}) isn't SwitchValueEventArgs", e.GetType() );
            return;
          }
          owner.SetSwitchState(arg.SwitchValue);
        }

        /// <summary>
        /// Forwards the prepare data to the RealFunction.
        /// </summary>
        /// <param name="e"></param>
        public override void Prepare( PrepareEventArgs e )
        {
          HelperFunctions.PassOnPrepareData( e, owner.realFunction, false, true );
        }
      }
      #endregion The SwitchControl gets its switch value from the core and forwards them as real values to the Function

      #region The Real Function get its real values from the SwitchControl and forwards them to third party SwitchControls

      protected class RealFunction : AssignerFunction
      {
        public const int ShortLegendLength = 4;
        private readonly RealToDeltaSwitch owner;

        public RealFunction( string functionToCreateName,
          AssignerRegularity functionToCreateRegularity, int functionToCreateRegular, int functionToCreateIndex, string[] legends, RealToDeltaSwitch adaptor )
          : base( functionToCreateName,
          functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex,
          DisplayAs.MultidisplayOnly, null, InputValidity.NotOn,
          OutputValidity.Optional, DisplayUnits.UnitsOn, LedColourType.LedFixedColour, true )
        {
          owner = adaptor;
          // Addd the legends
          this.AddLegends( legends );
        }

        protected internal override void Input( ValueEventArgs e )
        {
          // Real values arriving as input are only logged; nothing reaches the switch side.
          m_trace.TraceEvent( TraceEventType.Error, 0, "RealToDeltaSwitch, received real value, ought to forward it to switch." );
        }

        public void SetRealState(RealValueEventArgs newRealValue)
        {
          // Reached only through SetSwitchState, so displays get exactly Delta or 0.0.
          SendToDisplays( newRealValue );
        }
      }
      #endregion The Real Function get its real values from the SwitchControl and forwards them to third party SwitchControls
    }
    }
}
