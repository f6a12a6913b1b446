using System;
using System.Threading;

using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RehearseMode
{
    // ReSharper disable UnusedMember.Global

    /// <summary>
    ///     Provides the rehearse mode client implementation.
    /// </summary>
    public abstract class RehearseModeClient
    {
        /// <summary>
        ///     Gets a value indicating whether the rehearse mode client is for SDII or MDII rehearsal mode.
        /// </summary>
        public abstract ISpecifiesRehearsalPaths RehearsalPathsSpecifier { get; }

        /// <summary>
        ///     Gets the assigner regularity from the specified I/O network address.
        /// </summary>
        /// <param name="address">
        ///     The I/O network address.
        /// </param>
        public abstract AssignerRegularity GetRegularityFromAddress(Address address);

        /// <summary>
        ///     Gets the location of the assigner control module.
        /// </summary>
        public abstract AssignerControlLocation AssignerControlLocation { get; }

        /// <summary>
        ///     Gets the location of the assigner function module.
        /// </summary>
        public abstract AssignerFunctionLocation AssignerFunctionLocation { get; }

        protected RehearseModeClient()
        {
        }

        /// <summary>
        ///     Converts from the specified sample rate to its corresponding number of record ports (i.e., channels) for
        ///     that rate.
        /// </summary>
        /// <param name="sampleRate">
        ///     The sample rate to be converted.
        /// </param>
        /// <returns>
        ///     A 16-bit unsigned integer that is the number of record ports associated with <paramref name="sampleRate" />
        ///     .
        /// </returns>
        public static ushort ConvertSampleRateToChannelCount(SampleRate sampleRate)
        {
            // 48 kHz gives 64 channels and 96 kHz gives 32. Any other rate gives 0, which leaves
            // every channel block with no slots.
            switch (sampleRate)
            {
                case SampleRate.Rate48000:
                    return 64;
                case SampleRate.Rate96000:
                    return 32;
                default:
                    return 0;
            }
        }

        /// <summary>
        ///     Gets the rehearse mode client's sample rate.
        /// </summary>
        public SampleRate SampleRate
        {
            get
            {
                return sampleRate;
            }
            protected set
            {
                if (sampleRate == value)
                {
                    return;
                }
                sampleRate = value;
                OnSampleRateChanged();
            }
        }

        /// <summary>
        /// Subscribers are added and removed lock-free: the compare-and-swap is retried until no
        /// other thread has changed the delegate in between.
        /// </summary>
        public event EventHandler SampleRateChanged
        {
            add
            {
                var current = sampleRateChanged;
                EventHandler original;
                do
                {
                    original = current;
                    var combined = (EventHandler)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref sampleRateChanged, combined, original);
                } while (current != original);
            }
            remove
            {
                var current = sampleRateChanged;
                EventHandler original;
                do
                {
                    original = current;
                    var reduced = (EventHandler)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref sampleRateChanged, reduced, original);
                } while (current != original);
            }
        }

        void OnSampleRateChanged()
        {
            // The handler is read once so that a concurrent remove cannot leave a null delegate to
            // be called.
            var handler = sampleRateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        SampleRate sampleRate;
        EventHandler sampleRateChanged;
    }
}
