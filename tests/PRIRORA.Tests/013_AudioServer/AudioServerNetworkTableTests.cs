using System;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The ambisonics decoder block (NetworkTable): its binaural speaker array and HRTF switches gate each other,
    /// so that a 3D array is only paired with the MIT Compact HRTF set.
    /// </summary>
    public class AudioServerNetworkTableTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly PropertyInfo s_inputValid = typeof(AssignerFunction).GetProperty("InputValid", BindingFlags.NonPublic | BindingFlags.Instance);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }

            public AssignableFunction Find(FunctionId functionId) => FindFunction(functionId);
        }

        [Fact]
        public void A_horizontal_array_with_the_FHK_set_still_offers_MIT_Compact_and_a_3D_array_refuses_FHK()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                TestAssigner assigner;
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                int regular = AssignerRegularityHelper.Min(AssignerRegularity.PerChan);
                Type type = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.NetworkTable", true);
                var block = (ProcessingBlock)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { AssignerRegularity.PerChan, regular, AutoSection.FxParams }, null);
                var target = (EnumGenericFunction<AmbisonicsDecoderOutputTarget>)block.AllGenericFunctions
                    .Single(f => f.GenericAssignerFunction.Id.Name == "AmbisonicsDecoderOutputTarget");
                var array = (EnumGenericFunction<AmbisonicsBinauralVirtualSpeakerArray>)block.AllGenericFunctions
                    .Single(f => f.GenericAssignerFunction.Id.Name == "AmbisonicsDecoderBinauralVirtualSpeakerArray");
                var hrtf = (EnumGenericFunction<AmbisonicsBinauralHrtfData>)block.AllGenericFunctions
                    .Single(f => f.GenericAssignerFunction.Id.Name == "AmbisonicsDecoderBinauralHrtfData");
                Func<AmbisonicsBinauralHrtfData, object> validity = data => s_inputValid.GetValue(
                    assigner.Find(new FunctionId("AmbisonicsDecoderBinauralHrtfData." + data, AssignerRegularity.PerChan, regular, 0)));

                target.SetValue(EnumValueEventArgs<AmbisonicsDecoderOutputTarget>.GetEnumValueEventArgs(AmbisonicsDecoderOutputTarget.Binaural));
                array.SetValue(EnumValueEventArgs<AmbisonicsBinauralVirtualSpeakerArray>.GetEnumValueEventArgs(AmbisonicsBinauralVirtualSpeakerArray.TwoDimRegular8));
                hrtf.SetValue(EnumValueEventArgs<AmbisonicsBinauralHrtfData>.GetEnumValueEventArgs(AmbisonicsBinauralHrtfData.FhkNeumannKu100));
                Assert.Equal(InputValidity.InputValid, validity(AmbisonicsBinauralHrtfData.MitCompact));

                hrtf.SetValue(EnumValueEventArgs<AmbisonicsBinauralHrtfData>.GetEnumValueEventArgs(AmbisonicsBinauralHrtfData.MitCompact));
                array.SetValue(EnumValueEventArgs<AmbisonicsBinauralVirtualSpeakerArray>.GetEnumValueEventArgs(AmbisonicsBinauralVirtualSpeakerArray.ThreeDimRegular8));
                Assert.Equal(InputValidity.InputInvalid, validity(AmbisonicsBinauralHrtfData.FhkNeumannKu100));
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
