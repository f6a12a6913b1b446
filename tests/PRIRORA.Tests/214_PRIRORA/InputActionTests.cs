using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    public class InputActionTests
    {
        private static Timecode At(byte seconds) => new Timecode(CFrameRate.DefaultFrameRate, 1, 0, seconds, 0);

        [Fact]
        public void TimecodeActionFiresAtItsTimecode()
        {
            int fired = 0;
            var action = new TimecodeInputAction(1, At(10), (o, e) => fired++, true, false);

            Assert.True(action.ShouldFire(At(10)));
            Assert.False(action.ShouldFire(At(11)));
            action.Fire(new TimecodeInputEventArgs(At(10)));

            Assert.Equal(1, fired);
            Assert.True(action.HasFired);
        }

        [Fact]
        public void OneShotActionDisarmsAfterFiringUntilRearmed()
        {
            int fired = 0;
            var action = new TimecodeInputAction(1, At(10), (o, e) => fired++, true, true);

            action.Fire(new TimecodeInputEventArgs(At(10)));
            action.Fire(new TimecodeInputEventArgs(At(10)));
            Assert.Equal(1, fired);
            Assert.False(action.Armed);

            action.Armed = true;
            Assert.False(action.HasFired);
            action.Fire(new TimecodeInputEventArgs(At(10)));
            Assert.Equal(2, fired);
        }

        [Fact]
        public void DisarmedActionIgnoresInput()
        {
            int fired = 0;
            var action = new TimecodeInputAction(1, At(10), (o, e) => fired++, false, false);

            action.Fire(new TimecodeInputEventArgs(At(10)));

            Assert.Equal(0, fired);
            Assert.False(action.HasFired);
        }
    }
}
