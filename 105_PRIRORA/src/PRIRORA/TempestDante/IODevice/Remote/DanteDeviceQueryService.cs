/*
 * Declares the serializable result types and the WCF contract for a remote device query service:
 * callers create a device from a name and classification, list or look up devices, and fetch
 * parameter and I/O descriptions for one device or one of its I/Os. Result classes keep their
 * values in private DataMember fields behind getter-only properties.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace PRIRORA.TempestDante.IODevice.Remote
{
    /// <summary>
    /// The serializer reads and writes these private fields directly and does not run the
    /// constructor when deserializing.
    /// </summary>
    [DataContract]
    public class DanteIoInfo
    {
        [DataMember]
        private string m_name;
        [DataMember]
        private int m_numInputs;
        [DataMember]
        private int m_numOutputs;

        public DanteIoInfo( string name, int numInputs, int numOutputs )
        {
            m_name = name;
            m_numInputs = numInputs;
            m_numOutputs = numOutputs;
        }

        public string Name { get { return m_name; } }
        public int NumInputs { get { return m_numInputs; } }
        public int NumOutputs { get { return m_numOutputs; } }
    }

    [DataContract]
    public class DanteDeviceInfo
    {
        [DataMember]
        private string m_id;
        [DataMember]
        private string m_name;
        [DataMember]
        private string m_classification;
        [DataMember]
        private int m_index;

        public DanteDeviceInfo( string id, string name, string classification, int index, bool isOnline )
        {
            m_id = id;
            m_name = name;
            m_classification = classification;
            m_index = index;
            m_isOnline = isOnline;
        }

        public string Id { get { return m_id; } }
        public string Name { get { return m_name; } }
        public string Classification { get { return m_classification; } }
        public int Index { get { return m_index; } }

        /// <summary>
        /// Declared below the properties but still a member; without Order settings DataContract
        /// members serialize alphabetically, so position in the source does not matter.
        /// </summary>
        [DataMember]
        private bool m_isOnline;

        public bool IsOnline { get { return m_isOnline; } }
    }

    [ServiceContract( Namespace = "http://devicecontrol.example", Name = "DanteDeviceQueryService" )]
    public interface IDanteDeviceQueryService : IKeepAlive
    {
        [OperationContract( IsOneWay = false )]
        DanteDeviceInfo BuildDevice( string deviceName, string classificationName );

        /// <summary>
        /// One-way: the call returns once sent, and no reply or fault reaches the caller.
        /// </summary>
        [OperationContract( IsOneWay = true )]
        void DestroyOfflineDevice( string deviceId );

        /// <summary>
        /// Also one-way, so a failed rate change is not reported back.
        /// </summary>
        [OperationContract( IsOneWay = true )]
        void SetOfflineDeviceSampleRate( string deviceId, SampleRate newSampleRate );

        [OperationContract( IsOneWay = false )]
        string[] GetSupportedClassificationNames();

        /// <summary>
        /// These defaults live at the C# call site, not in the contract message, so callers that
        /// omit them send a null filter with exact matching.
        /// </summary>
        [OperationContract( IsOneWay = false )]
        DanteDeviceInfo[] GetDevices( string deviceNameFilter = null, bool allowPartialNameMatch = false );

        [OperationContract( IsOneWay = false )]
        DanteDeviceInfo GetInfoForDevice( string deviceId );

        [OperationContract( IsOneWay = false )]
        DanteParameterInfo[] GetParametersForDevice( string deviceId );

        [OperationContract( IsOneWay = false )]
        DanteIoInfo[] GetIoForDevice( string deviceId );

        [OperationContract( IsOneWay = false )]
        DanteParameterInfo[] GetParametersForIo( string deviceId, string ioName, bool ioIsInput, uint ioNumber = 1 );
    }
}
