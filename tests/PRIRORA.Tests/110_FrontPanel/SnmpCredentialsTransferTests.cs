using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.NetworkTypes;
using PRIRORA.Snmp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.FrontPanelShared
{
    /// <summary>
    /// The front panel's start makes the SNMP credentials transfer: the user name and pass phrases set from the
    /// settings GUI are sent once through the transfer controls when those are assigned, then cleared.
    /// </summary>
    public class SnmpCredentialsTransferTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void CredentialsSetFromTheSettingsAreSentOnceThroughTheTransferControlsAndCleared()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                {
                    new TestAssigner();
                }
            }
            // The console storage the settings live in finds its folder by the platform, as the other console storage tests set it.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            new SnmpCredentialsTransfer();

            // The settings GUI sets the user name and privacy pass phrase through its controls.
            var shownUsername = new List<ValueEventArgs>();
            var username = new EventAssignerControl("Snmp.Username.TestCtrl", AssignerRegularity.PerConsole, 0, 0);
            username.DisplayChanged += (s, e) => shownUsername.Add(e);
            Assigner.TheAssigner.AssignById(username, new FunctionId("Snmp.Username", AssignerRegularity.PerConsole, 0, 0));
            var privacy = new EventAssignerControl("Snmp.Privacy.TestCtrl", AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignById(privacy, new FunctionId("Snmp.Privacy", AssignerRegularity.PerConsole, 0, 0));
            username.Send(new TextValueEventArgs("operator"));
            privacy.Send(new TextValueEventArgs("secret-phrase"));

            // The receiving side's functions, which the transfer controls are assigned to.
            var sentUsername = new SnmpTextGenericFunction("SnmpTest.Username", AssignerRegularity.PerConsole, 0, 0, string.Empty, new[] { "User" });
            var sentPrivacy = new SnmpTextGenericFunction("SnmpTest.Privacy", AssignerRegularity.PerConsole, 0, 0, string.Empty, new[] { "Priv" });
            Assigner.TheAssigner.AssignById(new ControlId("Snmp.Transfer.Username", AssignerRegularity.PerConsole, 0, 0),
                new FunctionId("SnmpTest.Username", AssignerRegularity.PerConsole, 0, 0));
            Assigner.TheAssigner.AssignById(new ControlId("Snmp.Transfer.Privacy", AssignerRegularity.PerConsole, 0, 0),
                new FunctionId("SnmpTest.Privacy", AssignerRegularity.PerConsole, 0, 0));

            Assert.Equal("operator", sentUsername.CurrentTextValue.TxtValue);
            Assert.Equal("secret-phrase", sentPrivacy.CurrentTextValue.TxtValue);
            Assert.Equal(string.Empty, ((TextValueEventArgs)shownUsername[shownUsername.Count - 1]).TxtValue);
        }
    }
}
