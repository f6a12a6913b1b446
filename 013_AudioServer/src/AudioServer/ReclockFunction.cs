/*
 * Wires one reclock action to both an assigner button and a "Reclock" console command, each
 * calling Reclock on the DSP engine's clock control.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;

namespace AudioServer
{
    class ReclockFunction : AssignerFunction
    {
        public ReclockFunction(FunctionId functionId, CmdLevel cmdLevel)
            : base(functionId, DisplayAs.Button, LedValueEventArgs.Off, InputValidity.Active, OutputValidity.Legal, DisplayUnits.Text, LedColourType.Green, true)
        {
            // With a null command level no console command is registered.
            cmdLevel?.AddCmd(new Cmd("Reclock", "Resends main clock settings to the DSP.", OnReclockCmd));
        }

        /// <summary>
        /// Any input triggers a reclock; the value in e is ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            Reclock();
        }

        void Reclock()
        {
            PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.ClockControl.Reclock();
        }

        void OnReclockCmd(UserArgumentValues args)
        {
            Reclock();
        }
    }
}
