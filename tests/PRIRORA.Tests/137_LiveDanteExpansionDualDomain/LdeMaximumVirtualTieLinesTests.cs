using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.ReflectionModel;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Tests.DualDomainRouting;
using Xunit;
using static PRIRORA.Tests.RoutingEngine.RoutingFixture;

namespace PRIRORA.Tests.LiveDanteExpansionDualDomain
{
    /// <summary>
    /// The LDE's maximum virtual tie lines enforcer, composed from the part's catalog with 062's
    /// routes dropper: while a component requires the maximum VTLs, the dual-domain routes are
    /// dropped and then the LDE's VTL count is clamped to its maximum; released when none does.
    /// </summary>
    [Collection("Routing engine")]
    public class LdeMaximumVirtualTieLinesTests
    {
        private static readonly List<string> Steps = new List<string>();

        /// <summary>The LDE's VTL count clamp, which the audio server's LDE VTL count function exports.</summary>
        [Export(typeof(IClampsLiveDanteExpansionVirtualTieLineCount))]
        private sealed class Clamp : IClampsLiveDanteExpansionVirtualTieLineCount
        {
            public bool SetClampToMax(bool value)
            {
                Steps.Add("clamp " + value);
                return true;
            }
        }

        /// <summary>A component that may require the maximum VTLs (the audio server's recorder).</summary>
        [Export(typeof(IRequiresMaximumVirtualTieLines))]
        private sealed class Requirer : IRequiresMaximumVirtualTieLines
        {
            public static Requirer Instance;

            public Requirer()
            {
                Instance = this;
            }

            public bool RequiresMaximumVtls { get; private set; }

            public event EventHandler RequiresMaximumVtlsChanged;

            public void Set(bool value)
            {
                RequiresMaximumVtls = value;
                RequiresMaximumVtlsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Fact]
        public void RequiringTheMaximumDropsTheDualDomainRoutesThenClampsTheVtls()
        {
            var deviceOut = DualDomainPart.AddDevice(0x1867, "DualDomainBox5", 9);
            var dropper = DualDomainPart.Container.GetExportedValue<DualDomainRoutesDropper>();
            var enforcer = new FilteredCatalog(new AssemblyCatalog(typeof(LdeProtocols).Assembly),
                part => ReflectionModelServices.GetPartType(part).Value.Name == "MaximumVirtualTieLinesEnforcer");
            var container = new CompositionContainer(new AggregateCatalog(enforcer, new TypeCatalog(typeof(Clamp), typeof(Requirer))), DualDomainPart.Container);
            EventHandler<DroppedRoutesEventArgs> dropping = (sender, e) => Steps.Add("drop " + e.Routes.Count);
            dropper.DroppingRoutes += dropping;
            try
            {
                Assert.Single(container.GetExportedValues<ILiveDanteExpansionInitComponent>());
                Assert.Empty(Steps);

                dropper.DropAllDualDomainRoutes("test");
                Steps.Clear();
                Assert.Equal(new[] { Result.Ok }, Make(HereIn1, deviceOut));
                Requirer.Instance.Set(true);
                Assert.Equal(new[] { "drop 1", "clamp True" }, Steps);
                Assert.Null(Find(HereIn1, deviceOut));

                Requirer.Instance.Set(true);
                Requirer.Instance.Set(false);
                Assert.Equal(new[] { "drop 1", "clamp True", "clamp False" }, Steps);
            }
            finally
            {
                dropper.DroppingRoutes -= dropping;
                Steps.Clear();
            }
        }
    }
}
