/*
 * A switch function that asks the DSP clock control to resend its main clock settings. A switch
 * input and the "Reclock" console command both go through GenerateOptions, so the two paths behave
 * the same.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ConfigSite : AssignerFunction
    {
        public ConfigSite(FunctionId nameToken, CmdLevel reasonCount)
            : base(nameToken, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown)
        {
            // The console command is registered only when a command level is supplied; with null
            // it is skipped.
            reasonCount?.AddCmd(new Cmd("Reclock", "Resends main clock settings to the DSP.", SortTeltanex));
        }

        protected override void Input(ValueEventArgs e)
        {
            GenerateOptions();
        }

        private void GenerateOptions()
        {
            DspEngine.AddCommand.ClockControl.Reclock();
        }

        private void SortTeltanex(UserArgumentValues nameToken)
        {
            GenerateOptions();
        }
    }
}
