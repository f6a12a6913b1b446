using System;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.DanteStageBoxGUI.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;
using Xunit;

namespace PRIRORA.Tests.DanteStageBoxGUI.ViewModels
{
    /// <summary>
    /// The compensated stage boxes, whose handlers the Dante I/O setup registers. Their channels, fans and
    /// sensors hold real-valued controls (WPF), so a box is not constructed under Mono: the test takes the
    /// box as the handler's classification names it, bare, and reads what the loader scopes it by.
    /// </summary>
    public class CompensatedStageBoxClassificationTests
    {
        [Theory]
        [InlineData(typeof(CompensatedEightInOutStageBoxViewModel), "NetIoStageBoxCompEightInOut.", "SB 8.8 (Comp)")]
        [InlineData(typeof(CompensatedSixteenInStageBoxViewModel), "NetIoStageBoxCompSixteenIn.", "SB i16 (Comp)")]
        public void ABoxOfItsHandlersClassificationIsScopedAtTheRemoteDeviceByItsIndex(Type boxType, string prefix, string deviceType)
        {
            var handler = boxType.GetNestedType("ClassificationHandler");
            var box = (DanteDeviceViewModel)FormatterServices.GetUninitializedObject(boxType);

            var scope = box.GenerateScope();

            Assert.Equal(handler.GetCustomAttribute<DeviceClassificationAttribute>().Classification, box.Classification);
            Assert.Equal(AssignerRegularity.PerRemoteIODevice, scope.Regularity);
            Assert.Equal(box.Index + 1, scope.Regular);
            Assert.Equal(prefix, scope.NamePrefix);
            Assert.Equal(deviceType, box.DeviceType);
        }
    }
}
