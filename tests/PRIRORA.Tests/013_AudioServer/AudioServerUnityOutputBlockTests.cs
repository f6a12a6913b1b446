using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The single in/out block without DSP (MemorySerializer, the path's output and component block on
    /// the unity block MenuItemEditor): once it holds its unity block, its output carries its input's
    /// source, and a new source is told for its output.
    /// </summary>
    public class AudioServerUnityOutputBlockTests
    {
        private readonly List<int> changedOutputs = new List<int>();

        public void OnOutputChanged(object sender, int output)
        {
            changedOutputs.Add(output);
        }

        [Fact]
        public void The_output_carries_the_inputs_source_and_tells_its_change()
        {
            Type type = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.MemorySerializer", true);
            var block = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { AssignerRegularity.PerConsole, 0 }, null);
            EventInfo outputChanged = type.GetEvent("reasonAvailable");
            outputChanged.AddEventHandler(block, Delegate.CreateDelegate(outputChanged.EventHandlerType, this, GetType().GetMethod("OnOutputChanged")));

            Assert.True((bool)type.GetMethod("SortMenu").Invoke(block, null));
            changedOutputs.Clear();

            Assert.True((bool)type.GetMethod("ToggleConnection").Invoke(block, new object[] { 42, 0 }));
            var args = new object[] { FixedRoutes.SILENCE, 0 };
            Assert.True((bool)type.GetMethod("EditContext").Invoke(block, args));
            Assert.Equal(42, (int)args[0]);
            Assert.Equal(new[] { 0 }, changedOutputs);
        }
    }
}
