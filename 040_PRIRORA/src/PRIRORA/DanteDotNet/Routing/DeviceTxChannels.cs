using System;

namespace PRIRORA.DanteDotNet.Routing
{
    public sealed class DeviceTxChannels : DeviceChannels<TxChannel>
    {
        internal DeviceTxChannels(Func<IntPtr[]> channelHandleFunc)
            : base(channelHandleFunc)
        {
        }

        public override String Description
        {
            get { return "TX channels"; }
        }

        protected override TxChannel GetChannelByHandle(IntPtr channelHandle)
        {
            return TxChannel.GetOrBuild(channelHandle);
        }

        /// <summary>
        /// Reads every channel's name again; each changed name raises that channel's NameChanged.
        /// </summary>
        internal void RefreshNames()
        {
            foreach (TxChannel channel in AllChannels)
            {
                channel.RefreshName();
            }
        }
    }
}
