/*
 * Assembles the Tempest diagnostics command level and exports it to MEF as a shared ICommand, so
 * one instance serves each container. The importing constructor adds the environment command and
 * the service-discovery sublevel. AddToLevel then attaches the whole level under a parent level.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.TempestDante.Diagnostics.ServiceDiscovery;
using PRIRORA.UtilsLib;
namespace PRIRORA.TempestDante.Diagnostics
{
    [Export(typeof(ICommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TempestDanteRoot : ICommand
    {
        [ImportingConstructor]
        private TempestDanteRoot(EnvironmentCommand environmentCommand)
        {
            m_cmdLevel.AddCmd(environmentCommand.CreateCmd());
            m_cmdLevel.AddCmd(new ServiceDiscoveryCommandLevel().CmdLevel);
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the AddCmd calls in the
        /// constructor find this level already created.
        /// </summary>
        private readonly CmdLevel m_cmdLevel = new CmdLevel("Tempest", "Tempest-based Dante diagnostics.");

        public CmdLevel CmdLevel
        {
            get
            {
                PriroraAssert.Assert(m_cmdLevel != null);
                return m_cmdLevel;
            }
        }
        void ICommand.AddToLevel(CmdLevel parentLevel)
        {
            parentLevel.AddCmd(m_cmdLevel);
        }
    }
}
