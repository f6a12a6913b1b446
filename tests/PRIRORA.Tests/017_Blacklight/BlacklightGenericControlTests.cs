using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.Blacklight.GenericControl
{
    /// <summary>The program's I/O command level, which it shares with the Blacklight diagnostics.</summary>
    [Export(typeof(IProvidesBlacklightCmdLevel))]
    internal sealed class TestBlacklightCmdLevel : IProvidesBlacklightCmdLevel
    {
        public CmdLevel CmdLevel => Singleton<Interp>.Instance.FindOrAddLevel("IO", "Commands relating to I/O.");
    }

    [Collection("Blacklight")]
    public class BlacklightGenericControlTests
    {
        [Fact]
        public void The_diagnostics_component_puts_FORCEBLacklight_on_the_IO_level_and_it_refuses_a_port_out_of_range()
        {
            var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(IBlacklightDiagnostic).Assembly),
                new TypeCatalog(typeof(TestBlacklightCmdLevel))));
            container.GetExportedValues<PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent>().ToArray();

            var output = InterpTests.RunLines(interp => interp.CmdInterpLoop(), "IO.FORCEBLacklight 3 Twin");
            Assert.Contains("Invalid Blacklight port number.", output);
        }
    }
}
