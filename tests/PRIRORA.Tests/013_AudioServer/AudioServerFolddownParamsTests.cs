using System;
using System.Reflection;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes.Enums;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The system fold-down parameters per panner downmix (013's TemplateScope), which the
    /// monitoring fold-down's default panner (BuilderManager) reads.
    /// </summary>
    public class AudioServerFolddownParamsTests
    {
        [Fact]
        public void TheSystemDefaultDownmixUsesThePannerDefaultsAndEveryOtherKeepsItsOwnParams()
        {
            var type = typeof(BiquadMode).Assembly.GetType("AudioServer.TemplateScope", true);
            var table = Activator.CreateInstance(type, true);
            var get = type.GetMethod("UncheckStore", BindingFlags.Instance | BindingFlags.Public);
            Func<PannerDownmix, XyPannerFolddownParams> paramsFor = d => (XyPannerFolddownParams)get.Invoke(table, new object[] { d });

            Assert.Same(XyPanner.DefaultPannerFolddownParams, paramsFor(PannerDownmix.SystemDefault));

            var alternate = paramsFor(PannerDownmix.Alternate);
            Assert.NotSame(XyPanner.DefaultPannerFolddownParams, alternate);
            Assert.Same(alternate, paramsFor(PannerDownmix.Alternate));

            // A value outside the enum gets fresh parameters that are not stored.
            var unknown = paramsFor((PannerDownmix)99);
            Assert.NotSame(unknown, paramsFor((PannerDownmix)99));
        }
    }
}
