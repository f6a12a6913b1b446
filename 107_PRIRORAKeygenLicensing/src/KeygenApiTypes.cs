/*
 * Plain classes that KeygenApiClient's RestSharp calls fill from the server's JSON:API replies. A
 * Document carries the primary Data and any Errors, and the two-parameter Document adds Meta for
 * validation results. Licence, machine and entitlement resources share a type, id and attributes
 * shape, with the attributes nested as inner classes.
 */
using System;
using System.Collections.Generic;
using PRIRORA.Severity;

using System.Text.Json;
using System.Text.Json.Serialization;

namespace PRIRORA.KeygenLicensing
{
    public class KeygenApiTypes
    {
        // General
        public class Document<T>
        {
            public T Data { get; set; }
            public List<Error> Errors { get; set; }
        }

        /// <summary>
        /// Used where a reply has a top-level meta object, as with validate-key and machine
        /// activation; Meta stays null when the reply has none.
        /// </summary>
        public class Document<T, TValidation> : Document<T>
        {
            public TValidation Meta { get; set; }
        }

        public class Error
        {
            public string Title { get; set; }
            public string Detail { get; set; }
            public string Code { get; set; }
        }

        // Validation

        public class Validation
        {
            /// <summary>
            /// Callers read this with Code to learn why a licence failed; KeygenApiClient also
            /// overwrites these after a failed activation or heartbeat.
            /// </summary>
            public bool Valid { get; set; }
            public string Detail { get; set; }
            /// <summary>
            /// Maps the JSON "code" member explicitly; the other properties rely on the
            /// serializer's own name matching.
            /// </summary>
            [JsonPropertyName("code")]
            public string Code { get; set; }
        }

        // Licence

        public class License
        {
            public string Type { get; set; }
            public string ID { get; set; }
            public LicenseAttributes Attributes { get; set; }

            public class LicenseAttributes
            {
                public string Name { get; set; }
                /// <summary>
                /// Kept as raw strings; nothing here parses them.
                /// </summary>
                public string Expiry { get; set; }
                public string Created { get; set; }

                /// <summary>
                /// When true, KeygenApiClient sends a first ping during validation and reports the
                /// duration from its reply.
                /// </summary>
                public bool RequireHeartbeat { get; set; }
            }
        }

        public class Machine
        {
            public string Type { get; set; }
            public string ID { get; set; }
            public MachineAttributes Attributes { get; set; }

            public class MachineAttributes
            {
                public string Name { get; set; }

                public bool RequireHeartbeat { get; set; }

                public int HeartbeatDuration { get; set; }
            }
        }

        public class Entitlement
        {
            public string Type { get; set; }
            public string ID { get; set; }
            public EntitlementAttributes Attributes { get; set; }

            public class EntitlementAttributes
            {
                public string Name { get; set; }

                public string Code { get; set; }

                public EntitlementMetadata Metadata { get; set; }

                public class EntitlementMetadata
                {
                    /// <summary>
                    /// Nullable so a missing value reads as null rather than 0 minutes.
                    /// </summary>
                    public int? GracePeriodMinutes { get; set; }
                }
            }
        }
    }
}
