using System;
using System.Collections.Generic;

using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using ViewModel;


namespace PRIRORA.ViewModel.Versioning
{
    /// <summary>
    /// ViewModel for the firmware update dialog.
    /// </summary>
    public class UpdateViewModel : PRIRORA.UIFramework.ViewModel
    {
        #region Constructor and Fields

        private VersionDataTable firmwareUpdateDataTable;
        private bool updateIsInProgress;
 
        private bool serversConnected = false;

        private int progressPercent = 0;

        private bool updateCanBeAborted  = false;
        private string message = "";
 
        private readonly VectorContextAspectToken interfaceUpdater;

        public UpdateViewModel()
        {
            interfaceUpdater = new VectorContextAspectToken();
            interfaceUpdater.uriCache += OnInterfaceUpdaterChanged;
 
        }
 
        #endregion      // Constructor and Fields

        #region Component Update Controls

        private EmulatorSerializerAspectToken dspFirmwareUpdateControl;
        private EmulatorSerializerAspectToken DspFirmwareUpdateControl
        {
            set {dspFirmwareUpdateControl = value;}
 
            get {return dspFirmwareUpdateControl;}
        }

        private EmulatorSerializerAspectToken blToMadi1FirmwareUpdateControl;
        private EmulatorSerializerAspectToken BlToMadi1FirmwareUpdateControl
        {
            set {blToMadi1FirmwareUpdateControl = value;}
            get {return blToMadi1FirmwareUpdateControl;}
        }

        private EmulatorSerializerAspectToken blToMadi2FirmwareUpdateControl;
        private EmulatorSerializerAspectToken BlToMadi2FirmwareUpdateControl
        {
            set {blToMadi2FirmwareUpdateControl = value;}
 
            get {return blToMadi2FirmwareUpdateControl;}
        }

        private EmulatorSerializerAspectToken blToMadi3FirmwareUpdateControl;
        private EmulatorSerializerAspectToken BlToMadi3FirmwareUpdateControl
        {
            set {blToMadi3FirmwareUpdateControl = value;}
 
            get {return blToMadi3FirmwareUpdateControl;}
        }
 
        private EmulatorSerializerAspectToken blToMadi4FirmwareUpdateControl;
        private EmulatorSerializerAspectToken BlToMadi4FirmwareUpdateControl
        {
            set {blToMadi4FirmwareUpdateControl = value; }
            get {return blToMadi4FirmwareUpdateControl;}
        }

        private EmulatorSerializerAspectToken internal051Card1FirmwareUpdateControl;
        private EmulatorSerializerAspectToken Internal051Card1FirmwareUpdateControl
        {
            set {internal051Card1FirmwareUpdateControl = value;}
 
            get  { return internal051Card1FirmwareUpdateControl; }
        }

        private EmulatorSerializerAspectToken internal051Card2FirmwareUpdateControl;
        private EmulatorSerializerAspectToken Internal051Card2FirmwareUpdateControl
        {
            set { internal051Card2FirmwareUpdateControl = value; }
            get { return internal051Card2FirmwareUpdateControl; }
        }

        private BookmarkScopeAspectToken controlSoftwareDoUpdateControl;
        private BookmarkScopeAspectToken ControlSoftwareDoUpdateControl
        {
            set {  controlSoftwareDoUpdateControl = value;   }
            get {  return controlSoftwareDoUpdateControl; }
        }

        private BookmarkScopeAspectToken ioDoUpdateControl;
        private BookmarkScopeAspectToken IODoUpdateControl
        {
            set {ioDoUpdateControl = value;}
            get {return ioDoUpdateControl;  }
        }

        private BookmarkScopeAspectToken syncCardDoUpdateControl;
        private BookmarkScopeAspectToken SyncCardDoUpdateControl
        {
            set { syncCardDoUpdateControl = value; }
            get { return syncCardDoUpdateControl; }
        }

        private BookmarkScopeAspectToken tileFirmwareDoUpdateControl;
        private BookmarkScopeAspectToken TileFirmwareDoUpdateControl
        {
            set {  tileFirmwareDoUpdateControl = value;  }
            get  { return tileFirmwareDoUpdateControl;   }
        }
 
        #endregion

        #region Coonections
        public bool UpdateIsInProgress
        {
            get  { return updateIsInProgress;   }

            private set
            {
                if (updateIsInProgress == value)
                {
                    return;
                }

                updateIsInProgress = value;
                DisableAddin("UpdateIsInProgress");
                OnUpdateIsInProgressChanged();
            }
        }

        public int ProgressPercent
        {
            get  {  return progressPercent; }

            private set
            {
                if (progressPercent == value)
                {
                    return;
                }

                progressPercent = value;
                DisableAddin("ProgressPercent");
            }
        }

        public string Message
        {
            get  {   return message;   }
            private set
            {
                if (message == value)
                {
                    return;
                }

                message = value;
                DisableAddin("Message");
            }
        }

        public bool UpdateCanBeAborted
        {
           get {   return updateCanBeAborted;  }

           private set
           {
               if (updateCanBeAborted == value)
               {
                   return;
               }

               updateCanBeAborted = value;
               DisableAddin("UpdateCanBeAborted");
           }
        }

        /// <summary>
        /// Setup Assigner connections for component updaters
        /// </summary>
        public void ConnectToServers()
        { 
            Dictionary<PRIRORA.AssignerLib.AssignableControl, NetworkFunctionId> connections = new Dictionary<PRIRORA.AssignerLib.AssignableControl, NetworkFunctionId>
            {
                {new EmulatorSerializerAspectToken(VersionedComponent.ControlSoftware, "ControlSoftwareUpdateList", interfaceUpdater), MakeFunctionId("ControlSoftwareUpdateList")},
                {new EmulatorSerializerAspectToken(VersionedComponent.DspSoftware, "DspSoftwareUpdateList", interfaceUpdater), MakeFunctionId("DspSoftwareUpdateList")},

                {DspFirmwareUpdateControl = new EmulatorSerializerAspectToken(
                    VersionedComponent.DspFirmware, "DspFirmwareUpdateList", interfaceUpdater), MakeFunctionId("DspFirmwareUpdateList")},

                {BlToMadi1FirmwareUpdateControl = new EmulatorSerializerAspectToken(
                    VersionedComponent.BlToMadi1Firmware, "BLToMadiFirmwareUpdateList", interfaceUpdater, 0), MakeFunctionId("BLToMadiFirmwareUpdateList") },

                {BlToMadi2FirmwareUpdateControl = new EmulatorSerializerAspectToken(
                    VersionedComponent.BlToMadi2Firmware, "BLToMadiFirmwareUpdateList", interfaceUpdater, 1), MakeFunctionId("BLToMadiFirmwareUpdateList", 1) },

                {BlToMadi3FirmwareUpdateControl = new EmulatorSerializerAspectToken(
                    VersionedComponent.BlToMadi3Firmware, "BLToMadiFirmwareUpdateList", interfaceUpdater, 2), MakeFunctionId("BLToMadiFirmwareUpdateList", 2) },

                {BlToMadi4FirmwareUpdateControl = new EmulatorSerializerAspectToken(
                    VersionedComponent.BlToMadi4Firmware, "BLToMadiFirmwareUpdateList", interfaceUpdater, 3), MakeFunctionId("BLToMadiFirmwareUpdateList", 3) },

                {new EmulatorSerializerAspectToken(VersionedComponent.SyncCardFirmware, "SyncCardFirmwareUpdateList", interfaceUpdater),
                    MakeFunctionId("SyncCardFirmwareUpdater", 0, AssignerFunctionLocation.ControlSurface)},

                {new EmulatorSerializerAspectToken(VersionedComponent.TileFirmware, "TileFirmwareUpdateList", interfaceUpdater),
                    MakeFunctionId("TileFirmwareUpdateList", 0, AssignerFunctionLocation.Dsp)},

                {ControlSoftwareDoUpdateControl = new BookmarkScopeAspectToken("ControlSoftwareDoUpdate", this),
                    MakeFunctionId("ControlSoftwareDoUpdate")},

                {IODoUpdateControl = CreateIODoUpdateControl(),
                    MakeFunctionId("IODoUpdate")},

                {SyncCardDoUpdateControl = new BookmarkScopeAspectToken("SyncCardDoUpdate", this),
                    MakeFunctionId("SyncCardDoUpdate")},

                {TileFirmwareDoUpdateControl = new BookmarkScopeAspectToken("TileFirmwareDoUpdate", this),
                    MakeFunctionId("TileFirmwareDoUpdate", 0, AssignerFunctionLocation.Dsp)},

                {Internal051Card1FirmwareUpdateControl = new EmulatorSerializerAspectToken(
                    VersionedComponent.Internal051Card1, "Internal051CardFirmwareUpdateList", interfaceUpdater),  MakeFunctionId("Internal051CardFirmwareUpdateList")},

                {Internal051Card2FirmwareUpdateControl = new EmulatorSerializerAspectToken(
                    VersionedComponent.Internal051Card2, "Internal051CardFirmwareUpdateList", interfaceUpdater, 1), MakeFunctionId("Internal051CardFirmwareUpdateList", 1) },

            };

            foreach (KeyValuePair<PRIRORA.AssignerLib.AssignableControl, NetworkFunctionId> connection in connections)
            {
                PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(connection.Key.Id, AssignerControlLocation.ViewModel, 
                                                   connection.Value, connection.Value.Location);
            }

            serversConnected = true;
            RefreshDataTable();
        }

        private BookmarkScopeAspectToken CreateIODoUpdateControl()
        {
            BookmarkScopeAspectToken control = new BookmarkScopeAspectToken("IODoUpdate", this);
            control.categoryToken += OnIODoUpdateValidityChanged;

            return control;
        }

        private void OnIODoUpdateValidityChanged(object sender, System.EventArgs e)
        { 
            BookmarkScopeAspectToken control = sender as BookmarkScopeAspectToken;
            interfaceUpdater.AllowUpdateOfRemoteComponents = (control.InputValidity == InputValidity.Ok);
            RefreshDataTable();
        }

        private static NetworkFunctionId MakeFunctionId(string name, int index = 0, AssignerFunctionLocation location = AssignerFunctionLocation.ControlSurface)
        {
            return new NetworkFunctionId(new FunctionId(name, PRIRORA.NetworkTypes.AssignerRegularity.Tool, 0, index), location);
        }

        #endregion      //Components

        public VersionDataTable FirmwareUpdateDataTable
        {
            get  { return firmwareUpdateDataTable;  }
            private set { firmwareUpdateDataTable = value;
                DisableAddin("FirmwareUpdateDataTable");    }
        }

        public void DoUpdate(int rowIndex)
        {
            switch (FirmwareUpdateDataTable.GetComponentAtRow(rowIndex))
            {
                case VersionedComponent.ControlSoftware:
                    ControlSoftwareDoUpdateControl.Send(new ValueEventArgs());
                    break;

                case VersionedComponent.DspFirmware:
                    DspFirmwareUpdateControl.Send(new ValueEventArgs());
                    break;   

                case VersionedComponent.BlToMadi1Firmware:
                    BlToMadi1FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;

                case VersionedComponent.BlToMadi2Firmware:
                    BlToMadi2FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;

                case VersionedComponent.BlToMadi3Firmware:
                    BlToMadi3FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;

                case VersionedComponent.BlToMadi4Firmware:
                    BlToMadi4FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;

                case VersionedComponent.InternalA:
                case VersionedComponent.InternalB:
                case VersionedComponent.RemoteIO:
                    DoIOUpdate(rowIndex);
                    break;

                case VersionedComponent.SyncCardFirmware:
                    SyncCardDoUpdateControl.Send(new ValueEventArgs());
                    break;

                case VersionedComponent.TileFirmware:
                    DoTileFirmwareUpdate(rowIndex);
                    break;

                case VersionedComponent.Internal051Card1:
                    Internal051Card1FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;

                case VersionedComponent.Internal051Card2:
                    Internal051Card2FirmwareUpdateControl.Send(new ValueEventArgs());
                    break;

                default:
                    break;
            }
        }

        void DoTileFirmwareUpdate(int rowIndex)
        {
            int spec1;
            int spec2;
            int spec3;
            FirmwareUpdateDataTable.GetSpecifiersAtRow(rowIndex, out spec1, out spec2, out spec3);
 
            List<int> specifiers = new List<int> { spec3 };
            TileFirmwareDoUpdateControl.Send(new IntListValueEventArgs(specifiers));
        }

        private void DoIOUpdate(int rowIndex)
        {
            int spec1;
            int spec2;
            int spec3;
            FirmwareUpdateDataTable.GetSpecifiersAtRow(rowIndex, out spec1, out spec2, out spec3);
 
            List<int> specifiers = new List<int> { spec1, spec2, spec3 };
            IODoUpdateControl.Send(new IntListValueEventArgs(specifiers));
        }

        public void ProcessProgress(ProgressPopupValueEventArgs args)
        {
            UpdateUI(() =>
                {
                    Message = args.Message;
                    ProgressPercent = args.Progress;
                    UpdateCanBeAborted = args.CloseEnabled;
                    UpdateIsInProgress = args.Show;
                });
        }

        private void RefreshDataTable()
        {
            UpdateUI(UpdateDataTable);
        }

        private void OnInterfaceUpdaterChanged(object sender, EventArgs e)
        {
            if (serversConnected == false) { return; }

            RefreshDataTable();
        }

        #region Events  and  methods

        public event EventHandler UpdateIsInProgressChanged;

        private void OnUpdateIsInProgressChanged()
        {
            EventHandler handler = UpdateIsInProgressChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }            
        }

        private void UpdateDataTable()
        {
            FirmwareUpdateDataTable = interfaceUpdater.ShowDatabase();
        }
 
        #endregion         // Events  and  methods
    }
}
