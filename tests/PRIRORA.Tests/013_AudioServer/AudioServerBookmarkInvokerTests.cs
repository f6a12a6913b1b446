using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The solo channel's direct input block (013's BookmarkInvoker, SoloInPlaceBlock.cs): with Sum Both on,
    /// both the default and the external inputs are fed, so the Direct Input Select selector has no effect
    /// and is grayed out; with Sum Both off it chooses the input and takes input again.
    /// </summary>
    public class AudioServerBookmarkInvokerTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theItems = typeof(GenericStorageProjectItemDictionary).GetField("_thisItemDictionary", BindingFlags.NonPublic | BindingFlags.Static);
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void Direct_input_select_is_grayed_out_only_while_sum_both_is_on()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            object itemsBefore = s_theItems.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                // The solo showfile item, which the program registers at start.
                var client = new Client(ComponentType.AudioServer, "Test", 1, 1);
                client.SetAllowedLoadOrderedProjectItemNames(new List<string> { GenericStorageProjectItemType.Solo.ToString() });
                new GenericStorageProjectItemDictionary(client);
                // The block with only its selector and Sum Both switch; with no solo channel no gain is written.
                Type type = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.BookmarkInvoker", true);
                var block = FormatterServices.GetUninitializedObject(type);
                object Make(string field, string className, string name)
                {
                    var function = Activator.CreateInstance(type.Assembly.GetType("AudioServer." + className, true), Instance, null,
                        new object[] { name, AssignerRegularity.PerChan, AssignerRegularityHelper.Min(AssignerRegularity.PerChan), 0, block }, null);
                    type.GetField(field, Instance).SetValue(block, function);
                    return function;
                }
                var select = (GenericFunction)Make("directInputSelect", "TextFileService", "BookmarkInvokerTestsDirectInputSelect");
                var sum = (BoolGenericFunction)Make("directInputSum", "AssemblyManager", "BookmarkInvokerTestsDirectInputSum");
                var inputValid = typeof(AssignerFunction).GetProperty("InputValid", Instance);

                sum.SetValue(BoolValueEventArgs.True);
                Assert.Equal(InputValidity.InputInvalid, inputValid.GetValue(select.GenericAssignerFunction));

                sum.SetValue(BoolValueEventArgs.False);
                Assert.Equal(InputValidity.InputValid, inputValid.GetValue(select.GenericAssignerFunction));
            }
            finally
            {
                s_theItems.SetValue(null, itemsBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
