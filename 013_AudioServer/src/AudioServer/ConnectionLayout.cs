/*
 * Defines a boolean assigner function, starting false, that drives the generate flag of a
 * DatabaseResolver block. The constructor wires a switch assigner, snapshot storage keyed by the
 * block's AutoSection and master/slave link grouping. Each hardware update asks the owning block
 * to copy the current value into its DSP process.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    // StereoIdentGeneratorGenerate
    // <summary>
    // This assigner function controls the generation of the stereo identification signal on the StereoIdentGenerator addin
    // </summary>
    internal class ConnectionLayout : BoolGenericFunction
    {
        #region Constructors
        /// <summary>
        /// Label strings handed to the switch assigner.
        /// </summary>
        static readonly string[] PortRemote = { "Gen", "Generate" };
        private readonly DatabaseResolver WaveFileReader;
        public ConnectionLayout(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, DatabaseResolver activeNames)
            : base(BoolValueEventArgs.False) 
        {
            // Must be set before SetFunctions, because the snapshot storage created there reads
            // WaveFileReader.AutoSection.
            WaveFileReader = activeNames;
            SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, PortRemote, this), new SnapshotStorageGenericStorage(this, WaveFileReader.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }
        #endregion
        #region Private Methods
        private void DeployAssistant()
        {
        }
        #endregion
        protected override void UpdateHardware()
        {
            // ViewWindow copies CurrentBoolValue into the block's process under its lock, and does
            // nothing while no process is allocated.
            WaveFileReader.ViewWindow();
        }
    }
}
