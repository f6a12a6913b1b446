using System;
using System.Linq;
using System.Threading;
using PRIRORA.KeygenLicensing;
using Xunit;
using static PRIRORA.Tests.KeygenLicensing.LicensingServer;

namespace PRIRORA.Tests.KeygenLicensing
{
    public class KeygenLicensingTests
    {
        const string Fingerprint = "machine-fingerprint";

        static string Licence(bool valid, string code, bool requireHeartbeat = false)
        {
            return "{\"data\":{\"type\":\"licenses\",\"id\":\"lic-1\",\"attributes\":{\"name\":\"Live\",\"requireHeartbeat\":"
                + (requireHeartbeat ? "true" : "false") + "}},\"meta\":{\"valid\":" + (valid ? "true" : "false")
                + ",\"detail\":\"" + code.ToLowerInvariant() + "\",\"code\":\"" + code + "\"}}";
        }

        static string Machine(string id, int heartbeatDuration)
        {
            return "{\"data\":{\"type\":\"machines\",\"id\":\"" + id + "\",\"attributes\":{\"name\":\"desk\",\"requireHeartbeat\":true,\"heartbeatDuration\":" + heartbeatDuration + "}}}";
        }

        [Fact]
        public void AMadeUpKeyIsRefused()
        {
            using (var server = new LicensingServer(r => r.Route == "POST licenses/actions/validate-key"
                ? Answer(200, "{\"data\":null,\"meta\":{\"valid\":false,\"detail\":\"does not exist\",\"code\":\"NOT_FOUND\"}}")
                : null))
            {
                var result = new KeygenApiClient("acct", server.Uri).ValidateAndActivateLicence("MADE-UP-KEY-0000", Fingerprint, out bool requiresHeartbeat, out int duration);

                Assert.False(result.Meta.Valid);
                Assert.Equal("NOT_FOUND", result.Meta.Code);
                Assert.False(requiresHeartbeat);
                Assert.Equal(0, duration);
                var request = Assert.Single(server.Requests);
                Assert.Contains("MADE-UP-KEY-0000", request.Body);
                Assert.Contains(Fingerprint, request.Body);
            }
        }

        [Fact]
        public void NoLicenceComesBackWhenTheServerCannotBeReached()
        {
            string uri;
            using (var server = new LicensingServer(r => null))
                uri = server.Uri;

            Assert.Null(new KeygenApiClient("acct", uri).ValidateAndActivateLicence("KEY-1234", Fingerprint, out _, out _));
        }

        [Fact]
        public void AnUnregisteredMachineIsActivatedAndTheLicenceValidatedAgain()
        {
            int validations = 0;
            using (var server = new LicensingServer(r =>
                r.Route == "POST licenses/actions/validate-key" ? Answer(200, ++validations == 1 ? Licence(false, "NO_MACHINE") : Licence(true, "VALID"))
                : r.Route == "POST machines" ? Answer(201, Machine("m-1", 0))
                : null))
            {
                var result = new KeygenApiClient("acct", server.Uri).ValidateAndActivateLicence("KEY-1234", Fingerprint, out bool requiresHeartbeat, out _);

                Assert.True(result.Meta.Valid);
                Assert.False(requiresHeartbeat);
                Assert.Equal(new[] { "POST licenses/actions/validate-key", "POST machines", "POST licenses/actions/validate-key" }, server.Requests.Select(r => r.Route));
                Assert.Equal("License KEY-1234", server.Requests[1].Authorization);
                Assert.Contains("lic-1", server.Requests[1].Body);
            }
        }

        [Fact]
        public void ARefusedActivationMakesTheLicenceInvalidWithTheActivationError()
        {
            using (var server = new LicensingServer(r =>
                r.Route == "POST licenses/actions/validate-key" ? Answer(200, Licence(false, "FINGERPRINT_SCOPE_MISMATCH"))
                : r.Route == "POST machines" ? Answer(422, "{\"errors\":[{\"title\":\"Unprocessable resource\",\"detail\":\"machine limit reached\",\"code\":\"MACHINE_LIMIT_EXCEEDED\"}],\"meta\":{\"valid\":false}}")
                : null))
            {
                var result = new KeygenApiClient("acct", server.Uri).ValidateAndActivateLicence("KEY-1234", Fingerprint, out _, out _);

                Assert.False(result.Meta.Valid);
                Assert.Equal("MACHINE_LIMIT_EXCEEDED", result.Meta.Code);
                Assert.Equal(2, server.Requests.Count);
            }
        }

        [Fact]
        public void ALicenceThatNeedsAHeartbeatIsValidOnlyWhenTheFirstPingIsAnswered()
        {
            bool answerPings = true;
            using (var server = new LicensingServer(r =>
                r.Route == "POST licenses/actions/validate-key" ? Answer(200, Licence(true, "VALID", requireHeartbeat: true))
                : r.Route == "POST machines/" + Fingerprint + "/actions/ping" && answerPings ? Answer(200, Machine("m-1", 600))
                : null))
            {
                var client = new KeygenApiClient("acct", server.Uri);

                var result = client.ValidateAndActivateLicence("KEY-1234", Fingerprint, out bool requiresHeartbeat, out int duration);
                Assert.True(result.Meta.Valid);
                Assert.True(requiresHeartbeat);
                Assert.Equal(600, duration);

                answerPings = false;
                result = client.ValidateAndActivateLicence("KEY-1234", Fingerprint, out requiresHeartbeat, out duration);
                Assert.False(result.Meta.Valid);
                Assert.Equal(0, duration);
            }
        }

        [Fact]
        public void TheHeartbeatPingsTheMachineRepeatedlyOnceStarted()
        {
            using (var pinged = new SemaphoreSlim(0))
            using (var server = new LicensingServer(r =>
            {
                if (r.Route != "POST machines/" + Fingerprint + "/actions/ping") return null;
                pinged.Release();
                return Answer(200, Machine("m-1", 2));
            }))
            using (var heartbeat = new MachineHeartbeat(Fingerprint, "KEY-1234", new KeygenApiClient("acct", server.Uri)))
            {
                heartbeat.StartHeartbeat(2);

                Assert.True(pinged.Wait(15000));
                Assert.True(pinged.Wait(15000));
                Assert.Equal("License KEY-1234", server.Requests[0].Authorization);
            }
        }

        [Fact]
        public void AMachineIsDeactivatedByTheIdTheServerKnowsItBy()
        {
            using (var server = new LicensingServer(r =>
                r.Route == "GET machines/" + Fingerprint ? Answer(200, Machine("m-7", 600))
                : r.Route == "DELETE machines/m-7" ? Answer(204, "")
                : null))
            {
                Assert.True(new KeygenApiClient("acct", server.Uri).DeactivateMachine(Fingerprint, "KEY-1234"));
                Assert.Equal("DELETE machines/m-7", server.Requests.Last().Route);
            }
        }

        [Fact]
        public void DeactivationFailsWhenTheServerDoesNotKnowTheMachine()
        {
            using (var server = new LicensingServer(r => null))
            {
                Assert.False(new KeygenApiClient("acct", server.Uri).DeactivateMachine(Fingerprint, "KEY-1234"));
                Assert.DoesNotContain(server.Requests, r => r.Route.StartsWith("DELETE"));
            }
        }

        [Fact]
        public void TheLicencesEntitlementsAreListedAndAnErrorGivesNone()
        {
            using (var server = new LicensingServer(r => r.Route == "GET licenses/lic-1/entitlements"
                ? Answer(200, "{\"data\":[{\"type\":\"entitlements\",\"id\":\"e-1\",\"attributes\":{\"name\":\"Recorder\",\"code\":\"RECORDER\",\"metadata\":{\"gracePeriodMinutes\":30}}}]}")
                : null))
            {
                var client = new KeygenApiClient("acct", server.Uri);

                var entitlement = Assert.Single(client.GetEntitlementsForLicence("KEY-1234", "lic-1"));
                Assert.Equal("RECORDER", entitlement.Attributes.Code);
                Assert.Equal(30, entitlement.Attributes.Metadata.GracePeriodMinutes);
                Assert.Null(client.GetEntitlementsForLicence("KEY-1234", "lic-2"));
            }
        }
    }
}
