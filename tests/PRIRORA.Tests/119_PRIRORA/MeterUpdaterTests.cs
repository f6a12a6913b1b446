using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.DisplayUtils;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.GUIFrameworkAssignerMeters
{
    /// <summary>
    /// The signal meter bar's updater as its visual host drives it (the WPF bars are compiled, not
    /// run): it reads the bar's meter slots on each refresh and hands an overload on to its handler
    /// only when the shown state changes.
    /// </summary>
    public class MeterUpdaterTests
    {
        private static int s_nextDomain = 1900;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>
        /// The program registers the console's attack and release rate controls at start; with no
        /// function behind them the settings keep their default rates.
        /// </summary>
        private static readonly Lazy<bool> s_ballistics = new Lazy<bool>(() =>
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            }
            Singleton<MeterSettings>.Instance.RegisterGlobalAttackAndReleaseRateControls(
                new FunctionViewerControl(new NetworkFunctionId(name: "H119.MeterAttackRate", regularity: AssignerRegularity.PerConsole, regular: 0, index: 0, location: AssignerFunctionLocation.Here)),
                new FunctionViewerControl(new NetworkFunctionId(name: "H119.MeterReleaseRate", regularity: AssignerRegularity.PerConsole, regular: 0, index: 0, location: AssignerFunctionLocation.Here)));
            return true;
        });

        private sealed class OverloadHandler : IHandlesMeterOverloadUpdates
        {
            public readonly List<bool> States = new List<bool>();

            public void UpdateOverloadState(bool overloadState) => States.Add(overloadState);
        }

        [Fact]
        public void A_slot_overload_is_shown_once_and_cleared_when_it_ends_or_overloads_are_hidden()
        {
            Assert.True(s_ballistics.Value);
            var domain = (MeterDomain)Interlocked.Increment(ref s_nextDomain);
            var cache = global::PRIRORA.MeterSlotsLib.MeterSlots.RegisterMetering(new MeteringProfile(domain, 1, 2, 1) { SignalFormat = SignalFormat.Logarithmic });
            var info = new MeterFormatConverter.SingleMeterBarInfo();
            info.MeterEntries.Add(new MeterEntry(domain, 0, 1));
            var overloads = new OverloadHandler();
            var updater = new SignalMeterBarUpdater(MeterDisplayType.SignalLarge);
            updater.SetOverloadUpdateHandler(overloads);
            updater.SetMaxSignalDisplayHeight(200);
            updater.SetMeterBarInfo(info);

            cache.UpdateMeter(0, 1, -3, null, true, 10, 10);
            updater.RefreshAndUpdate();
            updater.RefreshAndUpdate();
            Assert.Equal(new[] { true }, overloads.States);

            cache.UpdateMeter(0, 1, -20, null, false, 10, 10);
            updater.RefreshAndUpdate();
            Assert.Equal(new[] { true, false }, overloads.States);

            cache.UpdateMeter(0, 1, -3, null, true, 10, 10);
            updater.SetDisplayOverload(false);
            updater.RefreshAndUpdate();
            Assert.Equal(new[] { true, false }, overloads.States);
        }
    }
}
