using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.RoutingEngine.IO;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The monitor section's format of one category (ContextConverter): its legs follow the format it
    /// is given, and a new format is reported as a rebuild with the new leg count.
    /// </summary>
    public class AudioServerMonitorFormatTests
    {
        [Fact]
        public void AMonitorCategorysLegsFollowItsFormat()
        {
            var type = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.ContextConverter", true);
            var converter = (IHasLegs)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { global::AudioServer.MonitorSectionFormatCategory.Alt }, null);
            var changes = new List<LegsConfigChangeEventArgs>();
            converter.NumLegsChanged += (s, e) => changes.Add(e);
            Assert.Equal(0, converter.NumLegs());

            type.GetProperty("AllocatePackage").SetValue(converter, StandardFormats.StereoFormat);

            Assert.Equal(2, converter.NumLegs());
            Assert.Equal(2, converter.FormatLabeller.ComponentLabels.Length);
            var change = Assert.Single(changes);
            Assert.Equal(2, change.Count);
            Assert.Equal(LegsConfigChangeStyle.Rebuilt, change.ChangeStyle);
        }
    }
}
