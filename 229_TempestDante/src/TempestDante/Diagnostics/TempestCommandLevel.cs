/*
 * Builds the "Tempest" command level and offers it to the host's command tree as an ICommand
 * export. MEF creates one shared instance and injects EnvironmentCommand. The constructor adds the
 * environment command and a service discovery sublevel, and AddToLevel later attaches the whole
 * level beneath a parent level.
 */
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.TempestDante.Diagnostics.ServiceDiscovery;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.Diagnostics
{
    [Export(typeof(ICommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TempestCommandLevel : ICommand
    {
        private readonly CmdLevel m_cmdLevel = new CmdLevel("Tempest", "Tempest-based Dante diagnostics.");
        [ImportingConstructor]
        private TempestCommandLevel(EnvironmentCommand environmentCommand)
        {
            m_cmdLevel.AddCmd(environmentCommand.CreateCommand());
            m_cmdLevel.AddCmd(new ServiceDiscoveryCommandLevel().CmdLevel);
        }
        public CmdLevel CmdLevel
        {
            get
            {
                PriroraAssert.Assert(m_cmdLevel != null);
                return m_cmdLevel;
            }
        }
        /// <summary>
        /// This is an explicit interface implementation, so it can be called only through an
        /// ICommand reference.
        /// </summary>
        void ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(m_cmdLevel);
        }
    }
}
