using System;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The Spacemap trajectory status assigner (013's SpacemapTrajectoryStatusAssigner) sends its play
    /// switch's request to the text OSC function that the OSC parameter lookup gives the Spacemap's
    /// trajectory status, on a fresh assigner (the program's is put back after).
    /// </summary>
    public class AudioServerSpacemapTrajectoryStatusTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>The text OSC function the status control is assigned to; keeps what it is sent.</summary>
        private sealed class TextOscFunction : AssignerFunction
        {
            public ValueEventArgs Received;

            public TextOscFunction(int index)
                : base(new NetworkFunctionId("TextOscFunction", AssignerRegularity.PerChan, 3, index, AssignerFunctionLocation.AudioServer),
                       DisplayAs.DisplayAsString, new TextValueEventArgs("Stop"))
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Received = e;
            }
        }

        [Fact]
        public void A_play_press_requests_play_from_the_trajectory_status_parameter()
        {
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                Assigner assigner;
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                // The Spacemap's trajectory status is text function 4 in the layout table.
                var status = new TextOscFunction(4);
                Type type = typeof(ConsoleOscIpAddressAssignerFunction).Assembly.GetType("AudioServer.SpacemapTrajectoryStatusAssigner");
                Activator.CreateInstance(type, AssignerRegularity.PerChan, 3);
                var play = new EventAssignerControl("AudioServerTests.SpacemapPlay", AssignerRegularity.PerChan, 3, 0);
                assigner.AssignByName(play, "SpacemapTrajectoryManager.Play", AssignerRegularity.PerChan, 3, 0);

                play.Send(SwitchValueEventArgs.Press);

                Assert.Equal("Play", ((TextValueEventArgs)status.Received).TxtValue);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
