/*
 * Wraps the licensing server's REST API with RestSharp and deserializes each reply into
 * KeygenApiTypes documents. Every request goes through one client rooted at the server base plus
 * the account id and uses JSON:API headers. ValidateAndActivateLicence is the main path. It
 * validates a key scoped to a machine fingerprint, and activates the machine through
 * ActivateMachine when validation reports that the fingerprint is not registered. It then sends a
 * first heartbeat if the licence requires one, and validates again if the result is still invalid.
 * SendHeartbeatPing is shared with MachineHeartbeat, whose SetState it calls to decide how loudly
 * each ping outcome is logged. Failures are logged through one static trace source and come back
 * as null, false or an invalid result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using RestSharp;

namespace PRIRORA.KeygenLicensing
{
    public class KeygenApiClient
    {
        /// <summary>
        /// Base used by the one-argument constructor; the account id is appended to it as a further
        /// path segment.
        /// </summary>
        private const string DefaultServerUri = "https://api.keygen.sh/v1/accounts";

        private readonly string m_serverUri;
        private readonly string m_accountId;
        /// <summary>
        /// One RestClient per instance, rooted at serverUri/accountId, so every request path below
        /// is relative to the account.
        /// </summary>
        private readonly RestClient m_client;

        /// <summary>
        /// Shared by all instances; licence keys written to it in this class pass through
        /// MaskLicenceKey first.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource s_trace = new PRIRORA.Severity.SeverityTraceSource("KeygenLicensing", SourceLevels.Information);

        public KeygenApiClient(string accountId) : this(accountId, DefaultServerUri)
        {
        }

        public KeygenApiClient(string accountId, string serverUri)
        {
            m_accountId = accountId;
            m_serverUri = serverUri;
            m_client = new RestClient($"{m_serverUri}/{m_accountId}");
        }

        /// <summary>
        /// Keeps only the last four characters for logs, e.g. "ABCD-1234-WXYZ" gives "****WXYZ".
        /// Null, empty or keys of four characters or fewer give just "****", so a short key is
        /// never shown whole.
        /// </summary>
        internal static string MaskLicenceKey(string licenceKey)
        {
            if (string.IsNullOrEmpty(licenceKey) || licenceKey.Length <= 4)
            {
                return "****";
            }
            return "****" + licenceKey.Substring(licenceKey.Length - 4);
        }

        /// <summary>
        /// Sends the key with the fingerprint as scope, so the server's verdict covers this machine
        /// as well. Returns null when nothing could be deserialized; otherwise it returns the
        /// document even if it holds errors, and the caller reads Meta.Valid and Meta.Code.
        /// </summary>
        public KeygenApiTypes.Document<KeygenApiTypes.License, KeygenApiTypes.Validation> ValidateLicence(string licenceKey, string machineFingerprint)
        {
            var request = new RestRequest("licenses/actions/validate-key", Method.Post);
            request.AddHeader("Content-Type", "application/vnd.api+json");
            request.AddHeader("Accept", "application/vnd.api+json");
            // Body shape is meta.key plus meta.scope.fingerprint; the property names of the
            // anonymous objects become the JSON member names.
            request.AddJsonBody(new
            {
                meta = new
                {
                    key = licenceKey,
                    scope = new
                    {
                        fingerprint = machineFingerprint
                    }
                }
            });

            var response = m_client.Execute<KeygenApiTypes.Document<KeygenApiTypes.License, KeygenApiTypes.Validation>>(request);
            
            if (response.Data == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, "Validation request failed - no response from server");
                return response.Data;
            }

            // Only the first error is logged, and the document is still returned below.
            if ((response.Data.Errors != null) && (response.Data.Errors.Count > 0))
            {
                var error = response.Data.Errors[0];
                s_trace.TraceEvent(TraceEventType.Error, "[ValidateLicence] Status={0} Title={1} Detail={2} Code={3}", response.StatusCode, error.Title, error.Detail, error.Code);
            }

            var validation = response.Data.Meta;
            s_trace.TraceEvent(TraceEventType.Information, "[ValidateLicence] Valid={0} LicenceKey={1} ValidationCode={2}", validation.Detail, MaskLicenceKey(licenceKey), validation.Code);

            return response.Data;
        }

        /// <summary>
        /// Registers the fingerprint as a machine under the licence id, authenticating with the key
        /// itself in the License authorization scheme. Returns null only when no document came
        /// back; otherwise it returns the document so the caller can inspect Meta and Errors.
        /// </summary>
        public KeygenApiTypes.Document<KeygenApiTypes.Machine, KeygenApiTypes.Validation> ActivateMachine(string licenceId, string licenceKey, string machineFingerprint)
        {
            var request = new RestRequest("machines", Method.Post);
            request.AddHeader("Authorization", $"License {licenceKey}");
            request.AddHeader("Content-Type", "application/vnd.api+json");
            request.AddHeader("Accept", "application/vnd.api+json");
            // JSON:API resource object with a type, attributes and a relationship that points at
            // the licence by id, so this call needs the licence id from a prior validation, not
            // the key.
            request.AddJsonBody(new
            {
                data = new
                {
                    type = "machine",
                    attributes = new 
                    {
                        fingerprint = machineFingerprint
                    },
                    relationships = new 
                    {
                        license = new 
                        {
                            data = new 
                            {
                                type = "licenses",
                                id = licenceId
                            }
                        }
                    }
                }
            });

            var response = m_client.Execute<KeygenApiTypes.Document<KeygenApiTypes.Machine, KeygenApiTypes.Validation>>(request);
            var activation = response.Data;

            if (activation == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, "Activation request failed - no response from server");
                return null;
            }

            if ((activation.Errors != null) && (activation.Errors.Count > 0))
            {
                var error = activation.Errors[0];
                s_trace.TraceEvent(TraceEventType.Error, "[ActivateMachine] Status={0} Title={1} Detail={2} Code={3}", response.StatusCode, error.Title, error.Detail, error.Code);
            }

            var data = activation.Data;
            // A document without machine data is still returned so the caller decides what it
            // means; only the log line differs.
            if (data == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, "Machine data null - assume licence is invalid");
                return activation;
            }

            s_trace.TraceEvent(TraceEventType.Information, "[ActivateMachine] DeviceId={0} LicenseId={1}", data.ID, licenceId);

            return activation;
        }

        /// <summary>
        /// Returns null only when the first validation gets no document. Otherwise it returns a
        /// document whose Meta says whether the licence may be used, possibly rewritten below by an
        /// activation or heartbeat failure.
        /// </summary>
        public KeygenApiTypes.Document<KeygenApiTypes.License, KeygenApiTypes.Validation> ValidateAndActivateLicence(string licenceKey, string machineFingerprint, out bool requiresHeartbeat, out int heartbeatDurationSeconds)
        {
            // Outputs are set first so every early return leaves them defined; the duration stays
            // 0 unless a heartbeat is required and the first ping succeeds.
            requiresHeartbeat = false;

            heartbeatDurationSeconds = 0;

            // Validate
            var validation = ValidateLicence(licenceKey, machineFingerprint);

            if (validation == null)
            {
                return validation;
            }

            var licenceData = validation.Data;
            // ID is needed for activation and Attributes for the heartbeat flag, so without them
            // the raw result is returned with the outputs unchanged.
            if ((licenceData == null) || (licenceData.ID == null) || (licenceData.Attributes == null))
            {
                s_trace.TraceEvent(TraceEventType.Error, "Licence Data null. Assume licence invalid");
                return validation;
            }

            // Handle code
            string code = validation.Meta.Code;

            // These codes mean this fingerprint has no activation under the licence. For example,
            // a first run that validates as NO_MACHINES is activated here and then validated again
            // further down.
            if (code == "FINGERPRINT_SCOPE_MISMATCH" || code == "NO_MACHINES" || code == "NO_MACHINE")
            {
                var activation = ActivateMachine(licenceData.ID, licenceKey, machineFingerprint);
                if(activation == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, "Activation null. Assume licence invalid");
                    return validation;
                }
                if (activation.Meta != null)
                {
                    // Workaround for if there's a machine limit and this licence key has reached its limit
                    // it will still return the MACHINE_LIMIT_EXCEEDED error here rather than the top level document
                    // so just a sanity precaution -for this situation we don't have a clear way to keep retrying and re-validate so
                    // just return the raw invalid result
                    if (!activation.Meta.Valid)
                    {
                        // set meta to invalid result and pass 
                        validation.Meta.Valid = false;
                        // The activation's first error code and detail replace the validation's,
                        // so the caller sees why activation was refused.
                        validation.Meta.Code = activation.Errors[0].Code;
                        validation.Meta.Detail = activation.Errors[0].Detail;                        
                        return validation;
                    }
                }
            }

            // Taken from the first validation's licence attributes, even when activation ran.
            requiresHeartbeat = licenceData.Attributes.RequireHeartbeat;

            if (requiresHeartbeat)
            {
                // The ping goes through a temporary MachineHeartbeat, so no periodic timer starts
                // here.
                var oneOffPing = SendOneOffHeartbeatPing(machineFingerprint, licenceKey);
                if ((oneOffPing == null) || (oneOffPing.Attributes == null))
                {
                    string message = $"Initial heartbeat failed";
                    s_trace.TraceEvent(TraceEventType.Error, message);

                    // This licence is bad, it's meant to require a heartbeat but we can't connect, so we need to treat it as a
                    // bad licence
                    validation.Meta.Valid = false;
                    return validation;
                }

                // Seconds the server allows between pings, read from the ping reply rather than
                // from the licence.
                heartbeatDurationSeconds = oneOffPing.Attributes.HeartbeatDuration;
            }

            // An invalid result is validated once more and the new document replaces it; this
            // covers the stale verdict left after a successful activation above. Heartbeat outputs
            // set above are kept.
            if (!validation.Meta.Valid)
            {
                validation = ValidateLicence(licenceKey, machineFingerprint);
                if (validation == null)
                {
                    return validation;
                }
                licenceData = validation.Data;
                if ((licenceData == null) || (licenceData.ID == null))
                {
                    s_trace.TraceEvent(TraceEventType.Error, "Licence Data null. Assume licence invalid");
                    return validation;
                }
            }

            return validation;
        }

        /// <summary>
        /// Makes two calls: a GET by fingerprint resolves the machine's server id, then a DELETE by
        /// that id removes the activation. Returns true only when the delete succeeds; a missing
        /// document, missing data or a failed status gives false with an error logged.
        /// </summary>
        public bool DeactivateMachine(string machineFingerprint, string licenceKey)
        {
            var fetchRequest = new RestRequest($"machines/{machineFingerprint}", Method.Get);
            fetchRequest.AddHeader("Accept", "application/vnd.api+json");
            fetchRequest.AddHeader("Authorization", $"License {licenceKey}");
            var fetchResponse = m_client.Execute<KeygenApiTypes.Document<KeygenApiTypes.Machine>>(fetchRequest);
            var machine = fetchResponse.Data;
            if (machine == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, $"Could not reach server to deactivate machine (fingerprint: {machineFingerprint})");
                return false;
            }

            var machineData = machine.Data;
            if (machineData == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, $"Machine data null - assume licence is invalid");
                return false;
            }

            s_trace.TraceEvent(TraceEventType.Information, "[RetrieveMachine] machineFingerprint={0} machineID={1} LicenseKey={2}", machineFingerprint, machineData.ID, MaskLicenceKey(licenceKey));


            var deleteReq = new RestRequest($"machines/{machineData.ID}", Method.Delete);
            deleteReq.AddHeader("Accept", "application/vnd.api+json");
            deleteReq.AddHeader("Authorization", $"License {licenceKey}");

            // Uses the untyped Execute because only the status matters; IsSuccessful is false for
            // transport failures and for non-success HTTP status codes.
            var response = m_client.Execute(deleteReq);
            if (!response.IsSuccessful)
            {
                s_trace.TraceEvent(TraceEventType.Error, $"Failed to deactivate machine ({machineData.ID}), associated with licence key {MaskLicenceKey(licenceKey)}. Response code: {response.StatusCode}. Error: {response.ErrorMessage}");
                return false;
            }

            s_trace.TraceEvent(TraceEventType.Information, $"Successfully deactivated machine ({machineData.ID}), associated with licence key {MaskLicenceKey(licenceKey)}");

            return true;
        }

        /// <summary>
        /// Lists the licence's entitlements by licence id, authorised with the key. Returns null
        /// when there is no document or any error is reported, otherwise the deserialized list. It
        /// asks for plain application/json, unlike the other calls.
        /// </summary>
        public List<KeygenApiTypes.Entitlement> GetEntitlementsForLicence(string licenceKey, string licenceId)
        {
            var request = new RestRequest($"licenses/{licenceId}/entitlements", Method.Get);
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", $"License {licenceKey}");
            var response = m_client.Execute<KeygenApiTypes.Document<List<KeygenApiTypes.Entitlement>>>(request);
            
            var entitlements = response.Data;
            if (entitlements == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, "Entitlements null, assume licence is invalid");
                return null;
            }

            if ((entitlements.Errors != null) && (entitlements.Errors.Count > 0))
            {
                var error = entitlements.Errors[0];
                s_trace.TraceEvent(TraceEventType.Error, "[GetEntitlements] Status={0} Title={1} Detail={2} Code={3}", response.StatusCode, error.Title, error.Detail, error.Code);
                return null;
            }

            foreach (var entitlement in entitlements.Data)
            {
                s_trace.TraceEvent(TraceEventType.Information, "[GetEntitlements] LicenceKey={0} Name={1} Code={2}", MaskLicenceKey(licenceKey), entitlement.Attributes.Name, entitlement.Attributes.Code);
            }

            return entitlements.Data;     
        }

        /// <summary>
        /// Pings target's fingerprint and reports the outcome to target.SetState: NO_RESPONSE when
        /// nothing deserializes, FAILED on errors or missing machine data, OK on success.
        /// shouldThrottle demotes the log line to Verbose; for example, the first OK after any
        /// other state logs at Information and later OKs in a row log at Verbose. Returns the
        /// machine data, which carries the server's current heartbeat duration, or null.
        /// </summary>
        internal KeygenApiTypes.Machine SendHeartbeatPing(MachineHeartbeat target)
        {
            var request = new RestRequest($"machines/{target.MachineFingerprint}/actions/ping", Method.Post);
            request.AddHeader("Accept", "application/vnd.api+json");
            request.AddHeader("Authorization", $"License {target.LicenceKey}");

            var heartbeat = m_client.Execute<KeygenApiTypes.Document<KeygenApiTypes.Machine>>(request);

            var data = heartbeat.Data;
            bool shouldThrottle = false;
            TraceEventType traceLevel;

            if (data == null)
            {
                target.SetState(HeartbeatState.NO_RESPONSE, out shouldThrottle);
                 
                traceLevel = shouldThrottle ? TraceEventType.Verbose : TraceEventType.Error;

                s_trace.TraceEvent(traceLevel, "Heartbeat ping failed - no response from server");
                return null;
            }

            if ((data.Errors != null) && (data.Errors.Count > 0))
            {
                var error = data.Errors[0];
                target.SetState(HeartbeatState.FAILED, out shouldThrottle);

                traceLevel = shouldThrottle ? TraceEventType.Verbose : TraceEventType.Error;

                s_trace.TraceEvent(traceLevel, "[HeartbeatPing] Status={0} Title={1} Detail={2} Code={3}", heartbeat.StatusCode, error.Title, error.Detail, error.Code);
                return null;
            }

            var machineData = data.Data;
            if (machineData == null)
            {
                target.SetState(HeartbeatState.FAILED, out shouldThrottle);

                traceLevel = shouldThrottle ? TraceEventType.Verbose : TraceEventType.Error;

                s_trace.TraceEvent(traceLevel, "Machine data null - assume licence is invalid");
                return null;
            }

            target.SetState(HeartbeatState.OK, out shouldThrottle);

            traceLevel = shouldThrottle ? TraceEventType.Verbose : TraceEventType.Information;

            s_trace.TraceEvent(traceLevel, "[HeartbeatPing] Fingerprint={0} DeviceId={1} LicenseKey={2} Duration={3}", target.MachineFingerprint, machineData.ID, MaskLicenceKey(target.LicenceKey), machineData.Attributes.HeartbeatDuration);

            return machineData;
        }

        /// <summary>
        /// Wraps the fingerprint and key in a fresh MachineHeartbeat so SendHeartbeatPing has a
        /// target. Its state starts UNKNOWN, so any outcome counts as a change and is logged
        /// unthrottled. Its timer is created stopped, so no periodic pings follow.
        /// </summary>
        internal KeygenApiTypes.Machine SendOneOffHeartbeatPing(string machineFingerprint, string licenceKey)
        {
            var machine = new MachineHeartbeat(machineFingerprint, licenceKey, this);
            return SendHeartbeatPing(machine);
        }
    }
}
