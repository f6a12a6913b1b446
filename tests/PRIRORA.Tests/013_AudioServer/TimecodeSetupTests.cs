using System.Linq;
using PRIRORA.AudioServer.TimecodeLib;
using PRIRORA.IpMidi;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    [Collection("Console")]
    public class TimecodeSetupTests
    {
        /// <summary>
        /// The start's timecode step makes the ipMIDI timecode port one of the port manager's sources.
        /// </summary>
        [Fact]
        public void InitRegistersTheIpMidiTimecodePortWithThePortManager()
        {
            TimecodeSetup.Init();

            int uid = Singleton<IpMidiManager>.Instance.IpMidiTimecodePort.TimecodePortUid;
            Assert.Contains(Singleton<TimecodePortManager>.Instance.GetAllValidSources(),
                source => source.PortId == uid && source.PortName == "ipMIDI");
        }
    }
}
