using System;
using PRIRORA.NetworkTypes.IODevice;

namespace RehearseMode
{
    /// <summary>
    /// Provides event data carrying a recorder host ID.
    /// </summary>
    internal class DomainProviderDriveConverter : EventArgs
    {
        readonly RecorderHostId _recorderHostId;

        /// <summary>
        /// The ID is stored as given and exposed read-only.
        /// </summary>
        public DomainProviderDriveConverter(RecorderHostId recorderHostId)
        {
            _recorderHostId = recorderHostId;
        }

        /// <summary>
        /// The recorder host ID.
        /// </summary>
        public RecorderHostId RecorderHostId
        {
            get { return _recorderHostId; }
        }
    }
}
