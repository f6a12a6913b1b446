/*
 * Base for decoding parameter collections from a word stream. The constructor reads the
 * ParameterId, skips an extra value for legacy protocol versions, and builds a dereferencing
 * scheme only when the ParameterId is defined. Derived constructors then call the size check and
 * the checksum check in turn. Each check records its failure in a flag (DataAssumedCorrupt or
 * DataFailedChecksum) and returns false, so the caller can stop. Decoded entries are kept in
 * ParameterDatas and exposed as a ParameterStateCollection.
 */
using System;
using System.Linq;
using Streaming = PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal abstract class QueueFactory : DisposableObject,
                                       Streaming.IReportsDecodingErrors
    {
        /// <summary>
        /// This is set once in the constructor, and it selects both the dereferencing scheme and
        /// the type codec.
        /// </summary>
        public readonly ParameterId windowSet;

        private Streaming.ParameterDeferencing.Scheme parentWindow;
        protected Streaming.ParameterDeferencing.Scheme DereferencingScheme
        {
            get  { return parentWindow;  }
            private set { parentWindow = value; }
        }

        private UInt32 parentFilter;
        protected UInt32 ExtractedDataSize
        {
            get  { return parentFilter;  }
            private set { parentFilter = value; }
        }

        private bool optionsID;
        public bool ParameterStatesAreDecodable
        {
            get  { return optionsID;  }
            private set { optionsID = value; }
        }

        /// <summary>
        /// This is the largest ExtractedDataSize that is accepted. A length equal to it still
        /// passes.
        /// </summary>
        public static readonly UInt32 colorList =
            SolteRen.ConMon.MessagePayload.MaxSizeBytes * 4 * 100;
        protected static bool AttachQueueAndPublishAssistant(UInt32 length)
        {
            return length <= colorList;
        }

        protected bool DeployNodeAndPublishAssistant(UInt32 length)
        {
            // Zero counts as "not yet set", so this guard throws only if a non-zero size was
            // stored before. After a size of 0, a second call would succeed.
            if (this.ExtractedDataSize != 0)
            {
                throw new System.InvalidOperationException (
                    "ExtractedDataSize may only be set once");
            }

            this.ExtractedDataSize = length;
            if (!AttachQueueAndPublishAssistant(this.ExtractedDataSize))
            {
                // The rejected length stays stored in ExtractedDataSize even though the size is
                // reported as corrupt.
                this.DataAssumedCorrupt = true;
                return false;
            }

            return true;
        }

        private bool containerInstance;
        public bool DataFailedChecksum
        {
            get  { return containerInstance;  }
            private set { containerInstance = value; }
        }

        protected QueueFactory (
                                    Version version,
                                    Streaming.ByteStream wordStream)
        {
            // The ParameterId must be the first thing read, because everything after it depends on
            // which parameter it names.
            windowSet = PathSet.PublishAssistant(wordStream);
            if (ProtocolVersioning.VersionHasLegacyParameterVersioning(version))
            {
                // Legacy versions put one extra value after the ParameterId. It is read here and
                // thrown away so that the stream stays aligned.
                NodeTree.PublishAssistant(wordStream);
            }

            // When this is false, DereferencingScheme stays null. Derived classes must check this
            // flag before decoding entries.
            ParameterStatesAreDecodable = windowSet.IsDefined();
            if (!ParameterStatesAreDecodable)
            {
                return;
            }

            this.DereferencingScheme =
                new Streaming.ParameterDeferencing.Scheme(windowSet);
        }

        protected bool UpdateDialogAndPublishAssistant (
                                          UInt32 expectedCrc,
                                          UInt32[] wordArray)
        {
            // The words are checksummed and compared with the value read from the stream. A
            // mismatch sets the flag but does not throw.
            if (ConnectionLoader.HideEmulator(wordArray) != expectedCrc)
            {
                this.DataFailedChecksum = true;
                return false;
            }

            return true;
        }

        private bool activeContainer;
        public bool DataAssumedCorrupt
        {
            get  { return activeContainer;  }
            private set { activeContainer = value; }
        }

        private ParameterData[] handlerAvailable;
        protected ParameterData[] ParameterDatas
        {
            get  { return handlerAvailable;  }
            set { handlerAvailable = value; }
        }

        /// <summary>
        /// A new collection is built on each access. If ParameterDatas was never set, for example
        /// because decoding stopped early, it is empty.
        /// </summary>
        public ParameterStateCollection ExitContextAndPublishAssistant
        {
            get
            {
                return new ParameterStateCollection(
                    this.windowSet,
                    this.ParameterDatas ?? Enumerable.Empty<ParameterData>());
            }
        }

        protected static ParameterData BuildPathAndPublishAssistant(
            Streaming.ParameterDereferencer addressDeref = null,
            Object state = null,
            ResultCode result = 0)
        {
            // A channel number takes precedence over an ownership domain. A dereferencer with both
            // gives ParameterChannelData, and one with neither, or a null dereferencer, gives a
            // plain ParameterData.
            if (addressDeref != null)
            {
                if (addressDeref.ChannelNumber.HasValue)
                {
                    return new ParameterChannelData(result,
                                                        addressDeref.ChannelNumber,
                                                        state);
                }
                else if (addressDeref.OwnershipDomain != null)
                {
                    return new OwnershipDomainData(addressDeref.OwnershipDomain,
                                                       result,
                                                       state);
                }
            }

            return new ParameterData(result, state);
        }

        /// <summary>
        /// The codec is looked up by this instance's ParameterId, so every entry in the collection
        /// shares one state type.
        /// </summary>
        protected Streaming.TypeCodec
            ShowDockingPaneAndPublishAssistant(Streaming.ILooksUpTypeCodecs codecLookup)
        {
            return codecLookup.GetTypeEncoder(this.windowSet);
        }
    }
}
