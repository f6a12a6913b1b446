#region Using Directives

using System.Linq;

using IOCard;

using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;

using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Provision;
using PRIRORA.SolraLor.Provision.Members;

using PRIRORA.Utils;

#endregion Using Directives

#if LiveStageBox_Ml_I32_16_Version
namespace LiveStageBox
{
	[PRIRORA.NetworkTypes.IODevice.DeviceClassification
		("Live I/O ML I.32", supportsRensavia70: true)]
	internal sealed class ActivityStream : AssistantCollection
	{
		IODevice.GroupProvider dataHeader;
        public static readonly Configuration currentUri = new PRIRORA.RouterCard.Configuration
            (ImageToken.nameHandle,
			 ImageToken.nameHandle);

        internal ActivityStream(IODevice.PaneTable childHandler, ushort sessionPosition)
            : base(childHandler, sessionPosition, uri: currentUri)
        {
            this.DisposeOptions();
        }

        public override DeviceSettings Settings
        {
            get
            {
                MlI32Settings settings = new MlI32Settings();
                base.OpenDatabase(settings);

                settings.Adcs = RegisterSymbol.OrderTreeNode().ToArray();

                return settings;
            }
        }

        protected override IODevice.GroupProvider BulkDeviceIO
        {
            get { return this.dataHeader; }
        }

		protected override void BuildAndRegisterIO(Host netHost)
		{
			base.BuildAndRegisterIO(netHost);

			SplitToolbar(netHost);

			//Bulk IO
			this.dataHeader =
				new IODevice.GroupProvider(
                    base.BulkIOSubHost,
					32/*primaryInCount*/,
					0/*primaryOutCount*/,
					PRIRORA.SolraLor.Signals.UInt32/*sampleSize*/,
					1/*slotUnit*/); //INBOUND = IN..., OUTBOUND = OUT...

            this.SearchDirectory(this.dataHeader);

            RegisterSymbol.BuildAnalogueIO(this.dataHeader.IncreasePane.GetEnumerator(), this.dataHeader.DisconnectBookmark.GetEnumerator());
		}
	}
}
#endif

#if LiveStageBox_Ml_O_32_16_Version
namespace LiveStageBox
{
	[PRIRORA.NetworkTypes.IODevice.DeviceClassification
		("Live I/O ML O.32", supportsRensavia70: true)]
	internal sealed class ToolboxCollection : AssistantCollection
	{
		IODevice.GroupProvider dataHeader;
        public static readonly Configuration currentUri = new PRIRORA.RouterCard.Configuration
            (ImageToken.firstVersion,
			 ImageToken.firstVersion);

        internal ToolboxCollection(IODevice.PaneTable childHandler, ushort sessionPosition)
            : base(childHandler, sessionPosition, uri: currentUri)
        {
            this.DisposeOptions();
        }

        public override DeviceSettings Settings
        {
            get
            {
                MlO32Settings settings = new MlO32Settings();
                base.OpenDatabase(settings);

                settings.Dacs = RegisterSymbol.DisableBookmark().ToArray();

                return settings;
            }
        }

        protected override IODevice.GroupProvider BulkDeviceIO
        {
            get { return this.dataHeader; }
        }

		protected override void BuildAndRegisterIO(Host netHost)
		{
			base.BuildAndRegisterIO(netHost);

			SplitToolbar(netHost);

			//Bulk IO
			this.dataHeader =
				new IODevice.GroupProvider(
                    base.BulkIOSubHost,
					0/*primaryInCount*/,
					32/*primaryOutCount*/,
					PRIRORA.SolraLor.Signals.UInt32/*sampleSize*/,
					1/*slotUnit*/); //INBOUND = IN..., OUTBOUND = OUT...

            this.SearchDirectory(this.dataHeader);

            RegisterSymbol.BuildAnalogueIO(this.dataHeader.IncreasePane.GetEnumerator(), this.dataHeader.DisconnectBookmark.GetEnumerator());
		}
	}
}
#endif

#if LiveStageBox_Ml_IO_32_16_Version
namespace LiveStageBox
{
	[PRIRORA.NetworkTypes.IODevice.DeviceClassification
		("Live I/O ML 32.32", supportsRensavia70: true)]
	internal sealed class TemplateContext : AssistantCollection
	{
		IODevice.GroupProvider dataHeader;
        public static readonly Configuration currentUri = new PRIRORA.RouterCard.Configuration
            (ImageToken.containerInstance,
			 ImageToken.containerInstance);

        internal TemplateContext(IODevice.PaneTable childHandler, ushort sessionPosition)
            : base(childHandler, sessionPosition, uri: currentUri)
        {
            this.DisposeOptions();
        }

        public override DeviceSettings Settings
        {
            get
            {
                Ml3232Settings settings = new Ml3232Settings();
                base.OpenDatabase(settings);

                settings.Adcs = RegisterSymbol.OrderTreeNode().ToArray();
                settings.Dacs = RegisterSymbol.DisableBookmark().ToArray();

                return settings;
            }
        }

        protected override IODevice.GroupProvider BulkDeviceIO
        {
            get { return this.dataHeader; }
        }

		protected override void BuildAndRegisterIO(Host netHost)
		{
			base.BuildAndRegisterIO(netHost);

			SplitToolbar(netHost);

			//Bulk IO
			this.dataHeader =
				new IODevice.GroupProvider(
                    base.BulkIOSubHost,
					32/*primaryInCount*/,
					32/*primaryOutCount*/,
					PRIRORA.SolraLor.Signals.UInt32/*sampleSize*/,
					1/*slotUnit*/); //INBOUND = IN..., OUTBOUND = OUT...

            this.SearchDirectory(this.dataHeader);

            RegisterSymbol.BuildAnalogueIO(this.dataHeader.IncreasePane.GetEnumerator(), this.dataHeader.DisconnectBookmark.GetEnumerator());
        }
	}
}
#endif
