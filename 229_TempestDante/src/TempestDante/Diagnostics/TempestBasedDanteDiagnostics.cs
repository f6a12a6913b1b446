/*
 * Exports a shared "Tempest" command level as an ICommand, holding the env command and the service
 * discovery command level. The constructor fills the level once, and AddToLevel attaches that same
 * level to whichever parent the caller passes.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.TempestDante.Diagnostics.ServiceDiscovery;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.Diagnostics
{
    /// <summary>This class implements Tempest-based Dante-specific commands.</summary>
    [Export(typeof(ICommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class TempestBasedDanteDiagnostics : ICommand
	{
		private readonly CmdLevel m_cmdLevel = new CmdLevel("Tempest", "Tempest-based Dante diagnostics.");

        [ImportingConstructor]
		private TempestBasedDanteDiagnostics(EnvironmentCommand environmentCommand)
		{
			// MEF must also resolve the environment command's TempestDanteEnvironment import
			// before it can build this part.
			m_cmdLevel.AddCmd(environmentCommand.CreateCmd());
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

        void ICommand.AddToLevel(CmdLevel level)
		{
			level.AddCmd(m_cmdLevel);
		}
	}
}
