using System;

namespace AudioEngine
{
    /// <summary> Defines Indexes of OSC RX Messages</summary>
    internal class ServerTable
    {
    
        /// <summary> /VolumePeakmeterSamples </summary>
        public const Int32 urlList = 0;

        /// <summary> /VolumePeakmeterUnsignedSamples </summary>
        public const Int32 cancelInitialized = 1;

        /// <summary> /VolumePeakmeterFloatSamples </summary>
        public const Int32 parentVersion = 2;

        /// <summary> /AddressableListSamples </summary>
        public const Int32 childUrl = 3;

        /// <summary> /SignalGeneratorSamples </summary>
        public const Int32 userDataID = 4;

        /// <summary> /DirectInSamples </summary>
        public const Int32 categoryID = 5;

        /// <summary> /ParamResponse/Group/Route </summary>
        public const Int32 keywordsCount = 6;

        /// <summary> /ParamResponse/Group/Write </summary>
        public const Int32 queryCache = 7;

        /// <summary> /ParamResponse/Group/Read </summary>
        public const Int32 containerCollection = 8;

        /// <summary> /ParamResponse/Group/Write/Route </summary>
        public const Int32 categoryEnabled = 9;

        /// <summary> /DeviceGetChannelUsed_r </summary>
        public const Int32 lineList = 10;

        /// <summary> /CardManagerGetFSSampleRate </summary>
        public const Int32 namesLength = 11;

        /// <summary> /DeviceSetChannelUsed </summary>
        public const Int32 userDataInitialized = 12;

        /// <summary> /DeviceSetChannelInState </summary>
        public const Int32 variableCollection = 13;

        /// <summary> /DeviceSetChannelInputGain </summary>
        public const Int32 userDataCollection = 14;

        /// <summary> /CardManagerSetFSSampleRate </summary>
        public const Int32 rootValues = 15;

        /// <summary> /DeviceGetChannelUsed </summary>
        public const Int32 keywordsPosition = 16;

        /// <summary> /CardManagerGetFSValue </summary>
        public const Int32 rootWindow = 17;

        /// <summary> /CardManagerSetFSValue </summary>
        public const Int32 filterInitialized = 18;

        /// <summary> /DeviceGetChannelSelriFen </summary>
        public const Int32 uriToken = 19;

        /// <summary> /DeviceSetChannelSelriFen </summary>
        public const Int32 handlerCollection = 20;

        /// <summary> /DeviceInterfaceCaptureRequest_r </summary>
        public const Int32 wrapperLength = 21;

        /// <summary> /CardHwUpdateFirmware </summary>
        public const Int32 nodePosition = 22;

        /// <summary> /DeviceSyncStatus </summary>
        public const Int32 userData = 23;

        /// <summary> /DeviceClearDSPCardsStatus </summary>
        public const Int32 colorList = 24;

        /// <summary> /DeviceVersionID </summary>
        public const Int32 nextFont = 25;

        /// <summary> /DeviceMirrorReference </summary>
        public const Int32 syncObjectInitialized = 26;

        /// <summary> /DeviceStatus </summary>
        public const Int32 lockSet = 27;

        /// <summary> /DeviceNumberOfActiveChannels </summary>
        public const Int32 lastOptions = 28;

        /// <summary> /DevicenumberOfPAudioIn </summary>
        public const Int32 outputList = 29;

        /// <summary> /DevicenumberOfPAudioOut </summary>
        public const Int32 nextWrapper = 30;

        /// <summary> /CardNumber </summary>
        public const Int32 rootWrapper = 31;

        /// <summary> /NumberCards </summary>
        public const Int32 childId = 32;

        /// <summary> /NumberDSPBoards </summary>
        public const Int32 outputInstance = 33;

        /// <summary> /DeviceNumberOfSoftwareVersion </summary>
        public const Int32 activeVariable = 34;

        /// <summary> /CardSerialNumber </summary>
        public const Int32 nextUri = 35;

        /// <summary> /OverClockSupported </summary>
        public const Int32 captionDisposed = 36;

        /// <summary> /OverClockAvailable </summary>
        public const Int32 categoryAvailable = 37;

        /// <summary> /DspSilenceTimer </summary>
        public const Int32 timerPosition = 38;

    }
}
