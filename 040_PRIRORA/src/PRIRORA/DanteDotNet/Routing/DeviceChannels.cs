using System;
using System.Linq;
using SolteRen.Routing;

namespace PRIRORA.DanteDotNet.Routing
{
    /// <summary>
    /// The channels of one direction of a routing device, as the Dante API last listed them. They
    /// are obtained again each time the device reports its channels changed, and invalidated when
    /// the device closes.
    /// </summary>
    public abstract class DeviceChannels<T> where T : Channel
    {
        private readonly Func<IntPtr[]> channelHandleFunc;
        private readonly object syncToken = new object();
        private T[] channels = new T[0];

        protected DeviceChannels(Func<IntPtr[]> channelHandleFunc)
        {
            this.channelHandleFunc = channelHandleFunc;
        }

        public abstract String Description { get; }

        /// <summary>
        /// The channel object for a Dante API channel handle.
        /// </summary>
        protected abstract T GetChannelByHandle(IntPtr channelHandle);

        /// <summary>
        /// True once the channels have been obtained from the open device; false again once they
        /// are invalidated.
        /// </summary>
        public bool HasObtainedChannels { get; private set; }

        /// <summary>
        /// Raised after <see cref="HasObtainedChannels"/> changed.
        /// </summary>
        public event EventHandler HasObtainedChannelsChanged;

        /// <summary>
        /// A snapshot of the channels, in the device's channel order.
        /// </summary>
        public T[] AllChannels
        {
            get
            {
                lock (syncToken)
                {
                    return channels;
                }
            }
        }

        /// <summary>
        /// The channel at this index, or null when there is none.
        /// </summary>
        public T GetChannelByIndex(UInt32 index)
        {
            T[] all = AllChannels;
            return index < all.Length ? all[index] : null;
        }

        /// <summary>
        /// The channel of this name (ordinal comparison), or null when there is none.
        /// </summary>
        public T GetChannelByName(String name)
        {
            return AllChannels.FirstOrDefault(channel => string.Equals(channel.Name, name));
        }

        /// <summary>
        /// Obtains the channels from the device again; channels the device no longer lists are
        /// invalidated, all of them when it lists none.
        /// </summary>
        internal void Refresh()
        {
            IntPtr[] handles = channelHandleFunc();
            if (handles == null)
            {
                Invalidate();
                return;
            }

            T[] obtained = handles.Select(GetChannelByHandle).ToArray();
            for (int index = 0; index < obtained.Length; ++index)
            {
                obtained[index].Index = index;
            }

            Replace(obtained, true);
            foreach (T channel in obtained)
            {
                channel.RefreshProperties();
            }
        }

        /// <summary>
        /// Invalidates every channel: the device has closed.
        /// </summary>
        internal void Invalidate()
        {
            Replace(new T[0], false);
        }

        private void Replace(T[] newChannels, bool hasObtainedChannels)
        {
            T[] dropped;
            bool changed;
            lock (syncToken)
            {
                dropped = channels.Except(newChannels).ToArray();
                channels = newChannels;
                changed = HasObtainedChannels != hasObtainedChannels;
                HasObtainedChannels = hasObtainedChannels;
            }

            foreach (IDisposable channel in dropped.OfType<IDisposable>())
            {
                channel.Dispose();
            }

            if (changed)
            {
                HasObtainedChannelsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override string ToString()
        {
            return Description + " (" + AllChannels.Length + ")";
        }
    }
}
