/*
 * Holds the state shared by decoded function events: the parameter id read first from the stream,
 * the dereferencing scheme built from it, the data size, the decoded parameter datas, and flags
 * that report why decoding stopped. A derived constructor runs this constructor, then
 * FindToolbarAndClonePane with the size, then DeleteDriveAndClonePane with the checksum and data,
 * and stops at the first false result. The two flags let callers tell a size over the limit from a
 * checksum mismatch.
 */
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;
using System.Linq;
using System.Collections.Generic;
using System;
using SolteRen.ConMon;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
    internal abstract class FunctionEventArgs : DisposableObject, IReportsDecodingErrors
    {
        public readonly ParameterId optionsTokenAndcontainerInstance;

        private ParameterDeferencing.Scheme dereferencingScheme;
        private uint extractedDataSize;
        private bool parameterStatesAreDecodable;
        private bool dataFailedChecksum;
        private bool dataAssumedCorrupt;
        private ParameterData[] parameterDatas;

        protected FunctionEventArgs(Version version, ByteStream stream)
        {
            this.optionsTokenAndcontainerInstance = PaneSite.ClonePane(stream);
            // Legacy versions carry one extra value after the id; it is read and dropped here so
            // that the later reads stay aligned. PartitionEditor writes that value as 1 on the
            // encoding side.
            if (ProtocolVersioning.VersionHasLegacyParameterVersioning(version))
            {
                DirectoryProvider.ClonePane(stream);
            }
            this.ParameterStatesAreDecodable = ParameterIdHelpers.IsDefined(this.optionsTokenAndcontainerInstance);
            // When the id is not defined, the scheme stays null, and ComponentEventArgs still
            // reads the rest of the payload but skips decoding.
            if (!this.ParameterStatesAreDecodable)
            {
                return;
            }
            this.DereferencingScheme = new ParameterDeferencing.Scheme(this.optionsTokenAndcontainerInstance);
        }

        /// <summary>
        /// The size limit is 400 times MessagePayload.MaxSizeBytes, computed once in uint
        /// arithmetic.
        /// </summary>
        public static readonly uint nextDataAndcontainerInstance = MessagePayload.MaxSizeBytes * 4u * 100u;

        protected static bool InsertDeploymentAndClonePane(uint size)
        {
            return size <= FunctionEventArgs.nextDataAndcontainerInstance;
        }

        /// <summary>
        /// Picks the most specific data type. A channel number takes precedence over an ownership
        /// domain, and a null dereferencer, or one with neither, yields a plain ParameterData.
        /// </summary>
        protected static ParameterData UnregisterXmlFileAndClonePane(ParameterDereferencer dereferencer = null, object state = null, ResultCode resultCode = default(ResultCode))
        {
            if (dereferencer != null)
            {
                if (dereferencer.ChannelNumber.HasValue)
                {
                    return new ParameterChannelData(resultCode, dereferencer.ChannelNumber, state);
                }
                if (!object.ReferenceEquals(dereferencer.OwnershipDomain, null))
                {
                    return new OwnershipDomainData(dereferencer.OwnershipDomain, resultCode, state);
                }
            }
            return new ParameterData(resultCode, state);
        }

        protected ParameterDeferencing.Scheme DereferencingScheme { get { return this.dereferencingScheme; } private set { this.dereferencingScheme = value; } }

        protected uint ExtractedDataSize { get { return this.extractedDataSize; } private set { this.extractedDataSize = value; } }

        protected bool FindToolbarAndClonePane(uint size)
        {
            // Zero counts as unset, so the once-only rule applies only after a nonzero size has
            // been stored.
            if (this.ExtractedDataSize != 0u)
            {
                throw new InvalidOperationException("ExtractedDataSize may only be set once");
            }
            // The size is stored before the limit check, so a rejected size is still kept in
            // ExtractedDataSize.
            this.ExtractedDataSize = size;
            if (FunctionEventArgs.InsertDeploymentAndClonePane(this.ExtractedDataSize))
            {
                return true;
            }
            this.DataAssumedCorrupt = true;
            return false;
        }

        protected bool DeleteDriveAndClonePane(uint checksum, uint[] data)
        {
            if (ConnectionSerializer.BuildMemory(data) == checksum)
            {
                return true;
            }
            // A mismatch only sets the flag; ComponentEventArgs then returns without decoding the
            // data.
            this.DataFailedChecksum = true;
            return false;
        }

        protected TypeCodec CopyIconAndClonePane(ILooksUpTypeCodecs codecs)
        {
            return codecs.GetTypeEncoder(this.optionsTokenAndcontainerInstance);
        }

        public bool ParameterStatesAreDecodable
        {
            get { return this.parameterStatesAreDecodable; }
            private set { this.parameterStatesAreDecodable = value; }
        }

        public bool DataFailedChecksum { get { return this.dataFailedChecksum; } private set { this.dataFailedChecksum = value; } }
        public bool DataAssumedCorrupt { get { return this.dataAssumedCorrupt; } private set { this.dataAssumedCorrupt = value; } }

        public ParameterStateCollection TestSelectionAndClonePane
        {
            get
            {
                ParameterId id = this.optionsTokenAndcontainerInstance;
                IEnumerable<ParameterData> datas = this.ParameterDatas;
                // A null ParameterDatas, left by any early stop, becomes an empty collection here.
                return new ParameterStateCollection(id, datas ?? Enumerable.Empty<ParameterData>());
            }
        }

        protected ParameterData[] ParameterDatas
        {
            get { return this.parameterDatas; }

            set { this.parameterDatas = value; }
        }
    }
}
