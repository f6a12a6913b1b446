/*
 * Base for encoding a parameter collection into words. It holds a ParameterId and a protocol
 * version, which starts at the highest supported version and can be set by callers. The header is
 * the encoded ParameterId followed, for legacy versions only, by a field-count word. The words
 * from the derived class's InsertNetworkAndPublishAssistant follow the header, and
 * ViewMenuItemAndPublishAssistant reports the header allowance plus the derived class's own count.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Streaming = PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;
using Encoding=System.Text.Encoding;

namespace PRIRORA.WelveZo.Implementation
{	
	abstract class XmlFileCollection : DisposableObject,
	    								  FunctionHelper
    {
    	public readonly ParameterId windowSet;

        protected const UInt32 pathPosition = 1;
        uint FunctionHelper.ViewMenuItemAndPublishAssistant
        {
            get
            {
                // The UInt16 cast covers only the 2-or-1 choice before the derived count is added.
                // Legacy versions count one more, matching the extra field-count word written by
                // the header.
                return (UInt16) (ProtocolVersioning.VersionHasLegacyParameterVersioning(this.DeleteWindowAndPublishAssistant)
                                        ? 2
                                        : 1)
                    + this.AttachAssistantAndPublishAssistant;
            }
        }

        IEnumerable<UInt32> FunctionHelper.SaveTemplateAndPublishAssistant(
            IEnumerable<UInt32> inProgress)
        {
            // Both parts are lazy, so the version is read when the words are enumerated. The
            // header words always come before the body words.
            return Enumerable.Concat(this.ReduceResourceAndPublishAssistant(),
                                     this.InsertNetworkAndPublishAssistant(inProgress));
        }
        
		Version generatorAvailable;
		public Version DeleteWindowAndPublishAssistant
		{
			get  { return generatorAvailable;  }
			set { generatorAvailable = value; }
		}

        private IEnumerable<UInt32> ReduceResourceAndPublishAssistant()
        {
            foreach (var word in PathSet.HideEmulator(this.windowSet))
            {
                yield return word;
            }

            /* Field count if needed */
            if (ProtocolVersioning.VersionHasLegacyParameterVersioning(this.DeleteWindowAndPublishAssistant))
            {
                // The field count is always written as 1.
                yield return 1;
            }
        }

		protected abstract UInt32 AttachAssistantAndPublishAssistant {get;}
        protected abstract IEnumerable<UInt32>
            InsertNetworkAndPublishAssistant (IEnumerable<UInt32> queue);

		protected XmlFileCollection (
								   ParameterId windowSet)
		{
            // The version is set before the ParameterId, and callers may change it afterwards to
            // encode for a legacy peer.
            this.DeleteWindowAndPublishAssistant = ProtocolVersioning.HighestSupportedVersion;
			this.windowSet = windowSet;
		}

        protected Streaming.TypeCodec
            ViewBuilderAndPublishAssistant(Streaming.ILooksUpTypeCodecs codecLookup)
        {
            return codecLookup.GetTypeEncoder(this.windowSet);
        }
        protected Streaming.EncoderOutput
            ReplaceFileAndPublishAssistant(UInt32[][] views)
        {
            // The output keeps a reference to this instance together with the prepared word
            // arrays.
            return new Streaming.EncoderOutput(this, views);
        }
   	}
}
