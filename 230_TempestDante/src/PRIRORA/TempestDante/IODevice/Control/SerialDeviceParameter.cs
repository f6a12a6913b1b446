/*
 * A base for parameters whose value travels as a string over a serial connection that is
 * registered once with a host. Received strings pass through ProcessNativeValue and are dropped
 * while a set is pending. A set stores the latest value and tick and starts a background task that
 * converts and sends it. Comparing the tick of the latest set, the last handled set and the last
 * received value decides what counts as pending and which value is newer.
 */
using System.Threading.Tasks;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Control
{
    public abstract partial class SerialDeviceParameter<TFormattedValue> : DeviceParameter<string, TFormattedValue>, ISerialDeviceParameter
    {
        /// <summary>
        /// The name under which the parameter registers with the serial host and which it uses in
        /// every get and set message.
        /// </summary>
        private readonly string m_SerialParameterName;

        /// <summary>
        /// Assigned once by RegisterSerialConnectionHost; later hosts are ignored.
        /// </summary>
        private IHostsSerialConnection m_SerialHost;


        protected SerialDeviceParameter(IHostsDeviceParameters host, string serialParameterName) : base(host)
        {
            m_SerialParameterName = serialParameterName;
        }

        private Task m_GatherTask;
        /// <summary>
        /// The tick of the latest set a send has handled, whether or not it succeeded; zero means
        /// none yet.
        /// </summary>
        private ulong m_LastProcessedTick;
        
        private TFormattedValue m_LastProcessedFormattedValue;
        /// <summary>
        /// The tick of the last received value the base accepted; zero means nothing has been
        /// received.
        /// </summary>
        private ulong m_LastChanged;
        /// <summary>
        /// Holds the last received string accepted by ProcessNativeValue; GetCurrentNativeValue
        /// returns it.
        /// </summary>
        private string m_LastSetValue;
        private ulong m_LastSet;
        /// <summary>
        /// Overwritten by each set, so only the latest value is sent when several arrive during one
        /// send.
        /// </summary>
        private TFormattedValue m_PendingSetValue;

        #region Implementation of ISerialDeviceParameter

        void ISerialDeviceParameter.RegisterSerialConnectionHost(IHostsSerialConnection serialHost)
        {
            // Null and repeat registrations are ignored, so the first host is kept.
            if (serialHost == null || m_SerialHost != null)
                return;

            m_SerialHost = serialHost;
            m_SerialHost.RegisterForParameterUpdates(m_SerialParameterName, this);
            TryRefreshValueFromHost();   
        }

        /// <summary>
        /// The same registration, for callers that hold the parameter by its own type.
        /// </summary>
        public void RegisterSerialConnectionHost(IHostsSerialConnection serialHost)
        {
            ((ISerialDeviceParameter)this).RegisterSerialConnectionHost(serialHost);
        }

        #endregion

        #region Refresh Methods

        public bool TryRefreshValueFromHost()
        {
            if (m_SerialHost?.IsConnected ?? false)
            {
                // Only a connected host is asked; otherwise false tells the caller that no refresh
                // request was sent.
                m_SerialHost.SendGetMessage(m_SerialParameterName);
                return true;
            }
            return false;
        }

        #endregion

        #region Set Methods

        protected override bool SetValueInHost(TFormattedValue formattedValue)
        {
            if (m_SerialHost != null)
            {
                m_LastSet = EnvironmentEx.TickCount64;
                m_PendingSetValue = formattedValue;
                if (m_GatherTask == null || m_GatherTask.IsCompleted)
                {
                    ShowDiskAndAddCommand();
                }
                // Reports success once the value is queued, before the send has happened or
                // succeeded.
                return true;
            }
            return false;
        }

        #endregion

        #region Overrides of DeviceParameter<string,TFormattedValue>

        public override bool ProcessNativeValue(string nativeValue, bool isValueFromBulkStatus)
        {
            // While a set is pending, device values are dropped, so an older echo cannot overwrite
            // the requested value.
            if (HasPendingSet)
                return false;

            bool propagate = base.ProcessNativeValue(nativeValue, isValueFromBulkStatus);

            if (propagate)
            {
                m_LastChanged = EnvironmentEx.TickCount64;
                m_LastSetValue = nativeValue;
            }

            return propagate;
        }

        #endregion

        #region Overrides of DeviceParameter

        public sealed override bool GetCurrentNativeValue(out string nativeValue)
        {
            nativeValue = m_LastSetValue;
            return HasReceivedValue;
        }

        #endregion

        /// <summary>
        /// For example, a set at tick 1000 with nothing yet handled is pending; once the send
        /// records 1000 it is not, but a set at 1005 during that send makes it pending again.
        /// </summary>
        private bool HasPendingSet => m_LastSet > m_LastProcessedTick;

        private bool HasProcessedValue => m_LastProcessedTick != 0;

        private bool HasReceivedValue => m_LastChanged != 0;

        private TFormattedValue LatestFormattedValue
        {
            get
            {
                TFormattedValue convertedValue;
                ConvertNativeValueToFormattedValue(m_LastSetValue, out convertedValue);

                if (HasProcessedValue && HasReceivedValue)
                {
                    // Whichever value is newer wins: a send handled at tick 2000 beats a value
                    // received at 1500, and neither gives the default.
                    return m_LastProcessedTick > m_LastChanged ? m_LastProcessedFormattedValue : convertedValue;
                }
                if (HasProcessedValue)
                    return m_LastProcessedFormattedValue;
                return HasReceivedValue ? convertedValue : default(TFormattedValue);
            }
        }

        private void OnGatherTaskCompleted(Task task)
        {
            ShowDiskAndAddCommand();
        }

        /// <summary>
        /// Starts a gather task that sends the pending set value to the serial host, unless no set
        /// is pending. A set made while the task runs only replaces the pending value; the task's
        /// completion then starts the next round with the latest value.
        /// </summary>
        private void ShowDiskAndAddCommand()
        {
            if (!HasPendingSet || m_SerialHost == null)
                return;
            m_GatherTask = Task.Run(() => SendPendingSetValue());
            m_GatherTask.ContinueWith(OnGatherTaskCompleted);
        }

        private void SendPendingSetValue()
        {
            // The set time is taken before the value, so a set arriving during the send stays
            // pending.
            ulong setTick = m_LastSet;
            TFormattedValue formattedValue = m_PendingSetValue;
            if (ConvertFormattedValueToNativeValue(formattedValue, out string nativeValue)
                && m_SerialHost.SendSetMessage(m_SerialParameterName, nativeValue))
            {
                m_LastProcessedFormattedValue = formattedValue;
            }
            // Advanced even when conversion or sending fails, so a failed value is not retried
            // until a newer set arrives.
            m_LastProcessedTick = setTick;
        }
    }
}
