using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.BulkIO.GenericControl
{
    /// <summary>
    /// The "SrcIn" switch function: a value set on it goes straight to the sample rate converter's hardware.
    /// </summary>
    [Collection("Console")]
    public class SrcInFunctionTests
    {
        private sealed class Src : IControlsSrc
        {
            public readonly List<bool> Applied = new List<bool>();

            public bool? LastInStateAppliedToHardware => Applied.Count == 0 ? (bool?)null : Applied[Applied.Count - 1];

            public void ApplySrcInStateToHardware(bool srcInState) => Applied.Add(srcInState);

            public event EventHandler LastInStateAppliedToHardwareChanged { add { } remove { } }
        }

        [Fact]
        public void ASetValueIsAppliedToTheHardware()
        {
            _ = PRIRORA.Tests.BlacklightIIBridgeDualDomain.BlacklightIIBridgeDualDomainTests.SharedAssigner.Value;
            // The program registers the showfile storage items with its project client at start.
            if (PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary.TheItemDictionary == null)
            {
                var client = new PRIRORA.ProjectLib.Client(ComponentType.FrontPanel, "Test", 1, 1);
                client.SetAllowedLoadOrderedProjectItemNames(new List<string> { PRIRORA.GenericFunctionLib.GenericStorageProjectItemType.Misc.ToString() });
                new PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary(client);
            }
            var src = new Src();
            var function = new SrcInFunction(new FunctionId("SrcIn", AssignerRegularity.PerNetworkIOCard, 7, 0), src);

            function.SetValue(BoolValueEventArgs.True);
            function.SetValue(BoolValueEventArgs.False);

            Assert.Equal(new[] { true, false }, src.Applied);
        }
    }
}
