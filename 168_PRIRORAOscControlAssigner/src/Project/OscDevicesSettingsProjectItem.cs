/*
 * Adapts OSC device settings to the project item interface through three delegates given at
 * construction: one supplies data to save, one reports unsaved changes and one clears that flag.
 * Save wraps freshly fetched data in a memento with this item's name, file name, version 2.0 and
 * the unsaved flag. Load and Clear go through the OscDeviceData setter, which raises DataChanged.
 * A loading flag is held during Load so WaitForLoadCompletion can poll it.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.Threading;

namespace PRIRORA.OscControl.Assigner.Project
{
    public class OscDevicesSettingsProjectItem : IProjectItem
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(OscDevicesSettingsProjectItem));

        /// <summary>
        /// Set only by Load and Clear; Save does not read it and calls the save delegate instead.
        /// </summary>
        private OscDevicesData m_oscDeviceData;

        private readonly Func<OscDevicesData> m_getDataToSave;
        private readonly Func<bool> m_getDataChangedState;
        private readonly Action m_clearDataChangedFlag;

        private bool m_loading;

        public OscDevicesSettingsProjectItem(Func<OscDevicesData> getDataToSave, Func<bool> getDataChangedState, Action clearDataChangedFlag)
        {
            m_getDataToSave = getDataToSave;
            m_getDataChangedState = getDataChangedState;
            m_clearDataChangedFlag = clearDataChangedFlag;
        }

        public string Name()
        {
            return @"OSC Devices Settings";
        }

        public string FileName()
        {
            return @"OscDevicesSettings";
        }

        public int DataMajorVersion()
        {
            return 2;
        }

        public int DataMinorVersion()
        {
            return 0;
        }

        public bool UnsavedData()
        {
            return m_getDataChangedState.Invoke();
        }

        public OscDevicesData OscDeviceData
        {
            get => m_oscDeviceData;
            set
            {
                m_oscDeviceData = value;
                DataChanged?.Invoke(this, new OscDevicesDataEventArgs(m_oscDeviceData));
            }
        }

        public event EventHandler<OscDevicesDataEventArgs> DataChanged;

        public void ClearUnsavedDataFlag()
        {
            m_clearDataChangedFlag.Invoke();
        }

        public void Save(out ProjectItemMemento itemMemento)
        {
            IProjectItem parentThis = this;
            var memento = new OscDevicesSettingsMemento(m_getDataToSave.Invoke());
            itemMemento = new ProjectItemMemento(memento, parentThis.Name(),
                parentThis.FileName(), parentThis.DataMajorVersion(), parentThis.DataMinorVersion(), parentThis.UnsavedData());
        }

        public void Load(ProjectItemMemento itemMemento)
        {
            m_loading = true;

            try
            {
                // A memento of another type, or one without data, returns early without raising
                // DataChanged; the finally block still clears the loading flag.
                if (!(itemMemento.Memento is OscDevicesSettingsMemento oscDevicesSettingsMemento) || oscDevicesSettingsMemento.ParameterData == null)
                {
                    return;
                }

                OscDeviceData = oscDevicesSettingsMemento.ParameterData;
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, @"IProjectItem.Load: Problem loading {0}", ex);
                // Errors from reading the memento or from DataChanged handlers are logged and
                // rethrown unchanged.
                throw;
            }
            finally
            {
                m_loading = false;
            }
        }

        public void WaitForLoadCompletion()
        {
            // Polls every 10 ms until Load's finally block clears the flag, and returns at once if
            // no load is running.
            while (m_loading)
            {
                Thread.Sleep(10);
            }
        }

        public void Clear()
        {
            // Raises DataChanged with null data.
            OscDeviceData = null;
        }

        public void SafeShutdown()
        {
        }

        public void WaitForSafeShutdownCompletion()
        {
        }

        public bool CheckValidDataVersion(int dataMajorVer)
        {
            // Accepts any major version up to 2, e.g. 1 or 2 but not 3; the minor version is not
            // checked.
            return dataMajorVer <= ((IProjectItem) this).DataMajorVersion();
        }
    }
}
