using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.UIFramework.Assigner
{
    /// <summary>The programs hand AssignerControlViewModel the surface they serve (SetSurfaceIdProvider).</summary>
    public class SurfaceIdProviderTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class Surface : IProvidesSurfaceId
        {
            public SurfaceId? Id;

            public SurfaceId? GetSurfaceId() => Id;
        }

        private sealed class EchoFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public EchoFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void WhatAViewModelSendsCarriesTheProvidersSurfaceWithoutChangingSharedValues()
        {
            Assert.NotNull(s_assigner.Value);
            var surface = new Surface();
            var scope = new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "SurfaceId.246." + Guid.NewGuid() + "." };
            var colour = new EnumAssignerControlViewModel<LedColourType>();
            colour.BuildAssignerControl(scope, "Colour");
            var function = new EchoFunction(scope.NamePrefix + "Echo");
            s_assigner.Value.AssignById(colour.ControlId, function.Id);
            AssignerControlViewModel.SetSurfaceIdProvider(surface);
            try
            {
                colour.RequestSetValue(LedColourType.Red);
                surface.Id = new SurfaceId(ConnectivityMode.Internal, 3);
                colour.RequestSetValue(LedColourType.Red);
            }
            finally
            {
                AssignerControlViewModel.SetSurfaceIdProvider(null);
            }

            Assert.Equal(2, function.Inputs.Count);
            // no surface known yet: the value goes as it is, from the default (internal) surface
            Assert.Equal(SurfaceId.DefaultInternalIntId, function.Inputs[0].SurfaceId);
            Assert.Equal((short)new SurfaceId(ConnectivityMode.Internal, 3), function.Inputs[1].SurfaceId);
            Assert.Equal(LedColourType.Red, ((EnumValueEventArgs<LedColourType>)function.Inputs[1]).EnumValue);
            // the shared value keeps no surface
            Assert.Equal(SurfaceId.DefaultInternalIntId, EnumValueEventArgs<LedColourType>.GetEnumValueEventArgs(LedColourType.Red).SurfaceId);
        }
    }
}
