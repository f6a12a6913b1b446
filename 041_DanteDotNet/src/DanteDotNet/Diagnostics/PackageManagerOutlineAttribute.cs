/*
 * Gathers the ConMon diagnostic commands under one "Conmon" command level and offers that level
 * through a MEF ICommand export. The private constructor creates each command object, reads its
 * Cmd once and adds it to the level. AddToLevel then nests the whole prepared level under the
 * caller's level.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// The Export attribute lets a MEF composition container find this class as an ICommand part.
    /// </summary>
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.ICommand))]
    internal class PackageManagerOutlineAttribute : PRIRORA.DanteDotNet.Diagnostics.ICommand
    {
        private readonly CmdLevel conMonLevel = new CmdLevel("Conmon", "ConMon commands");
        #region private

        private PackageManagerOutlineAttribute()
        {
            // The commands are added to the level in the order of these calls.
            conMonLevel.AddCmd(new ProcessFactoryOutlineAttribute().Cmd);
            conMonLevel.AddCmd(new ServerHelperOutlineAttribute().Cmd);
            conMonLevel.AddCmd(new ResourceSetOutlineAttribute().Cmd);
            conMonLevel.AddCmd(new ContextStreamOutlineAttribute().Cmd);
            conMonLevel.AddCmd(new AssemblyLayoutOutlineAttribute().Cmd);
            conMonLevel.AddCmd(new PartitionSetOutlineAttribute().Cmd);
            conMonLevel.AddCmd(new DeploymentCollectionOutlineAttribute().Cmd);
            conMonLevel.AddCmd(new WindowListOutlineAttribute().Cmd);
            conMonLevel.AddCmd(new WindowInfoOutlineAttribute().Cmd);
            conMonLevel.AddCmd(new StubLoaderOutlineAttribute().Cmd);
            conMonLevel.AddCmd(new SolutionTreeOutlineAttribute().Cmd);
        }
        #endregion

        #region implemented


        /// <summary>
        /// This is an explicit interface implementation, so it can be called only through an
        /// ICommand reference.
        /// </summary>
        void PRIRORA.DanteDotNet.Diagnostics.ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(conMonLevel);
        }
        #endregion
    }
}
