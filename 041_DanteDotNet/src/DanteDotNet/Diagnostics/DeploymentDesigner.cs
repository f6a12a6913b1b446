/*
 * Groups the BROADcast, CONTrol, IDentify and STATus send commands under a SEND command level. The
 * level is built once in the constructor, and Cmd returns that same level on every read.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;
    using ConMon = PRIRORA.DanteDotNet.Diagnostics.ConMon;

    internal class DeploymentDesigner : ConMon.Command
    {
        #region Instance values

        readonly CmdLevel rootOptions;

        #endregion

        internal DeploymentDesigner()
        {
            rootOptions = new CmdLevel(@"SEND", @"Commands that send ConMon messages.");
            rootOptions.AddCmd(new QueueAttribute().Cmd);
            rootOptions.AddCmd(new TemplateDictionary().Cmd);
            rootOptions.AddCmd(new ToolboxEditor().Cmd);
            rootOptions.AddCmd(new BuilderAttribute().Cmd);
        }

        public override CmdBase Cmd => rootOptions;
    }
}
