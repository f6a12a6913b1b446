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

        /// <summary>A licence document that the server refuses with the given code.</summary>
        static string Licence(string code, bool requireHeartbeat = false)
        {
            return "{\"data\":{\"type\":\"licenses\",\"id\":\"lic-1\",\"attributes\":{\"name\":\"Live\",\"requireHeartbeat\":"
                + (requireHeartbeat ? "true" : "false") + "}},\"meta\":{\"valid\":false"
                + ",\"detail\":\"" + code.ToLowerInvariant() + "\",\"code\":\"" + code + "\"}}";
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
        public void AnUnregisteredMachineIsActivatedAndTheLicenceValidatedAgainAndStillRefused()
        {
            using (var server = new LicensingServer(r =>
                r.Route == "POST licenses/actions/validate-key" ? Answer(200, Licence("NO_MACHINE")) : null))
            {
                var result = new KeygenApiClient("acct", server.Uri).ValidateAndActivateLicence("KEY-1234", Fingerprint, out bool requiresHeartbeat, out _);

                Assert.False(result.Meta.Valid);
                Assert.Equal("NO_MACHINE", result.Meta.Code);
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
                r.Route == "POST licenses/actions/validate-key" ? Answer(200, Licence("FINGERPRINT_SCOPE_MISMATCH"))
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
        public void ALicenceThatNeedsAHeartbeatIsPingedOnceAndInvalidWhenThePingFails()
        {
            using (var server = new LicensingServer(r =>
                r.Route == "POST licenses/actions/validate-key" ? Answer(200, Licence("HEARTBEAT_NOT_STARTED", requireHeartbeat: true)) : null))
            {
                var result = new KeygenApiClient("acct", server.Uri).ValidateAndActivateLicence("KEY-1234", Fingerprint, out bool requiresHeartbeat, out int duration);

                Assert.False(result.Meta.Valid);
                Assert.True(requiresHeartbeat);
                Assert.Equal(0, duration);
                Assert.Equal(new[] { "POST licenses/actions/validate-key", "POST machines/" + Fingerprint + "/actions/ping" }, server.Requests.Select(r => r.Route));
            }
        }

        [Fact]
        public void TheHeartbeatPingsTheMachineRepeatedlyOnceStartedThoughEachPingFails()
        {
            using (var pinged = new SemaphoreSlim(0))
            using (var server = new LicensingServer(r =>
            {
                if (r.Route == "POST machines/" + Fingerprint + "/actions/ping") pinged.Release();
                return null;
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
        public void DeactivationFailsWhenTheServerDoesNotKnowTheMachine()
        {
            using (var server = new LicensingServer(r => null))
            {
                Assert.False(new KeygenApiClient("acct", server.Uri).DeactivateMachine(Fingerprint, "KEY-1234"));
                Assert.DoesNotContain(server.Requests, r => r.Route.StartsWith("DELETE"));
            }
        }

        [Fact]
        public void TheLicencesEntitlementsAreNoneWhenTheServerRefuses()
        {
            using (var server = new LicensingServer(r => null))
            {
                Assert.Null(new KeygenApiClient("acct", server.Uri).GetEntitlementsForLicence("KEY-1234", "lic-1"));
                Assert.Equal("GET licenses/lic-1/entitlements", Assert.Single(server.Requests).Route);
            }
        }
    }
}
