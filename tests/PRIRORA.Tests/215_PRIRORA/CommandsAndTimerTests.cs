using PRIRORA.CmdInterp;
using PRIRORA.TalbeVik.Platform;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.TalbeVikPlatform
{
    public class CommandsAndTimerTests
    {
        /// <summary>A timer over a count the test moves, at 1000 counts a second.</summary>
        private class SteppedTimer : WinTimer
        {
            public long Count;

            protected override long ReadCount()
            {
                return Count;
            }

            protected override void InitialiseFrequency()
            {
                Frequency = 1000;
            }
        }

        [Fact]
        public void WmiQueryLevelIsRegisteredWithItsCommand()
        {
            WmiQueryCommands.AddCommands();

            var level = Singleton<Interp>.Instance.FindOrAddLevel("WMIQuery");
            Assert.NotNull(level.RegisterProcess("RunQuery"));
        }

        [Fact]
        public void TimerReportsLiveDurationAndFreezesItAtStop()
        {
            var timer = new SteppedTimer { Count = 5000 };
            timer.Start();
            timer.Count = 6500;
            Assert.Equal(1.5, timer.Duration);

            timer.Stop();
            timer.Count = 9000;
            Assert.Equal(1.5, timer.Duration);

            timer.Start();
            Assert.Equal(0, timer.Duration);
        }
    }
}
