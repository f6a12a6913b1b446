using System;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.PriroraRugOsc.Core;

namespace PRIRORA.OscControl
{
    /// <summary>
    /// Connects several OSC parameters so that they should be sent as a single message.
    /// </summary>
    public class ParameterLink : IEquatable<ParameterLink>
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ParameterLink");
        private readonly DeviceParameterId[] m_ids;

        /// <summary>
        /// Constructs a new ParameterLink.
        /// </summary>
        public ParameterLink(params DeviceParameterId[] parameterIds)
        {
            // The caller's array is kept without a copy, so it must not change afterwards.
            // Equality and hashing read it, and the registry stores links in a HashSet.
            m_ids = parameterIds;
        }

        /// <summary>
        /// The IDs of the parameters that are linked.
        /// </summary>
        public DeviceParameterId[] Ids => m_ids.ToArray();

        /// <summary>
        /// Indicates whether this link contains a parameter with the provided <see cref="DeviceParameterId"/>.
        /// </summary>
        public bool ContainsId(DeviceParameterId id)
        {
            return m_ids.Contains(id);
        }

        /// <summary>
        /// Attempts to retrieve the argument for the provided <see cref="DeviceParameterId"/> from the provided OSC message.
        /// </summary>
        /// <param name="message">The OSC message from which to extract arguments.</param>
        /// <param name="id">The ID of the parameter to retrieve the argument for.</param>
        /// <returns>The argument, or <see langword="null"/> if an argument could not be retrieved.</returns>
        public object ExtractArgumentForParameter(OscMessage message, DeviceParameterId id)
        {
            if (!ContainsId(id))
            {
                return null;
            }

            // A parameter's position in the link is its argument position in the message. For
            // example, the third ID reads message[2].
            var index = Array.IndexOf(m_ids, id);
            
            // All bitfield parameters in a link share one int argument, and each keeps only its
            // own bits. For example, 0b1011 with mask 0b0011 gives 3.
            if (id.ParameterType == NetworkTypes.OSC.ParameterType.Bitfield)
            {
                // A Bitfield-typed ID that is not a BitfieldDeviceParameterId falls through to
                // positional extraction below.
                switch (id)
                {
                    case BitfieldDeviceParameterId bitfieldId:
                    {
                        int argument;
                        if (message.Count == 1 && message[0] is int temp)
                        {
                            argument = temp;
                        }
                        else
                        {
                            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, 
                                "Could not determine the correct bitfield argument. Message count: {0}. Message: {1}", 
                                message.Count, 
                                message.ToString());
                            // Anything other than exactly one int argument yields null.
                            return null;
                        }

                        return argument & bitfieldId.BitFieldMask;
                    }
                }
            }

            // A message with fewer arguments than this position yields null.
            if (message.Count <= index) return null;
            return message[index];
        }

        /// <inheritdoc />
        public bool Equals(ParameterLink other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Equality and the hash depend on order, so the same IDs in a different order form a
            // different link.
            if (m_ids.Length != other.m_ids.Length) return false;
            for(int i = 0; i < m_ids.Length; i++)
            {
                if (!m_ids[i].Equals(other.m_ids[i])) return false;
            }

            return true;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ParameterLink) obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            if (m_ids == null) return 0;
            unchecked
            {
                var hash = 17;
                foreach (var id in m_ids)
                {
                    hash = (hash * 397) ^ (id?.GetHashCode() ?? 0);
                }

                return hash;
            }
        }
    }
}
