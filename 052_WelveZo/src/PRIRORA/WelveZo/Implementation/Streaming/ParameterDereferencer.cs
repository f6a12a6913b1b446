/*
 * Holds the optional channel number and ownership domain that qualify a parameter. They are filled
 * either from in-memory parameter data or from a binary stream, where the channel is read before
 * the domain. Dereference emits them again as 32-bit words in that same order.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    using System.IO;

    using global::PRIRORA.WelveZo.Implementation;

    public class ParameterDereferencer
    {
        private readonly uint? channelNumber;
        private readonly Domain ownershipDomain;

        public ParameterDereferencer(ParameterData parameterData)
        {
            // The two type checks are independent, so data matching both sets both fields, and
            // data matching neither leaves both null.
            if (parameterData is ParameterChannelData)
            {
                var channelParameterData = (ParameterChannelData) parameterData;
                // A null channel leaves channelNumber null, so Dereference yields no channel word.
                if (channelParameterData.Channel != null)
                {
                    channelNumber = channelParameterData.Channel.Value;
                }
            }
            if (parameterData is OwnershipDomainData)
            {
                var ownershipDomainParameterData = (OwnershipDomainData)parameterData;
                ownershipDomain = ownershipDomainParameterData.Domain;
            }
        }

        public ParameterDereferencer(BinaryReader reader, ParameterId parameterId)
        {
            PriroraAssert.Assert(reader != null);
            // Reads must follow Dereference's order: one big-endian channel word first, then the
            // encoded domain.
            if (ParameterIdHelpers.IsDereferencedByChannel(parameterId))
            {
                channelNumber = BinaryReaderHelpers.ReadUInt32BigEndian(reader);
            }

            if (ParameterIdHelpers.IsDereferencedByOwnershipDomain(parameterId))
            {
                ownershipDomain = DomainCodec.Decode(reader);
            }
        }

        public uint? ChannelNumber => channelNumber;
        public Domain OwnershipDomain => ownershipDomain;

        internal IEnumerable<uint> Dereference
        {
            get
            {
                if (channelNumber != null)
                {
                    yield return channelNumber.Value;
                }
                if (ownershipDomain != null)
                {
                    foreach (var word in DomainCodec.Encode(ownershipDomain))
                    {
                        yield return word;
                    }
                }
            }
        }
    }
}
