namespace SolteRen.Routing;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.ExceptionServices;

/// <summary>
/// Represents a Dante audio subscription for a single device and channel.
/// </summary>
public partial class DanteSubscription
{
    /// <summary>
    /// Blank subscription containing "none@none"
    /// </summary>
    public static DanteSubscription Blank = new DanteSubscription(null, null);

    /// <summary>
    /// Keeps strings and tokens pinned in memory for this object's lifetime.
    /// </summary>
    private msclr.interop.marshal_context m_marshalContext;

    /// <summary>
    /// The name of the Dante device that is sending this audio or 
    /// <c>null</c> which means any device having this specific channel 
    /// - or nothing at all (wildcard) if this specific channel is also 
    /// <c>null</c>.
    /// </summary>
    private string m_deviceName;
    /// <summary>
    /// Native copy of m_deviceName owned by this object; it stays valid only while this object
    /// lives.
    /// </summary>
    private unsafe sbyte* m_deviceNameChars;

    /// <summary>
    /// The name of the specific Dante audio channel being sent from the device that corresponds to 
    /// this subscription or <c>null</c> which means any channel from 
    /// the device (specific) this subscription is subscribing to - or any channel from any device if 
    /// <see cref="m_deviceName"/> is also <c>null</c>.
    /// </summary>
    private string m_channelName;
    /// <summary>
    /// Native copy of m_channelName with the same lifetime rule as m_deviceNameChars.
    /// </summary>
    private unsafe sbyte* m_channelNameChars;

    /// <summary>
    /// The name of the Dante device that is sending this audio or 
    /// <c>null</c> which means any device having this specific channel 
    /// - or nothing at all (wildcard) if this specific channel is also 
    /// <c>null</c>.
    /// </summary>
    public string DeviceName
    {
        get
        {
            return m_deviceName;
        }
    }

    /// <summary>
    /// Pointer to the ANSI char-set C-string version of DeviceName that remains pinned in memory 
    /// during the lifespan of this object.
    /// </summary>
    public unsafe sbyte* DeviceNameChars
    {
        get
        {
            return m_deviceNameChars;
        }
    }

    /// <summary>
    /// The name of the specific Dante audio channel being sent from the device that corresponds to 
    /// this subscription or <c>null</c> which means any channel from 
    /// the device (specific) this subscription is subscribing to - or any channel from any device if 
    /// <see cref="m_deviceName"/> is also <c>null</c>.
    /// </summary>
    public string ChannelName
    {
        get
        {
            return m_channelName;
        }
    }

    /// <summary>
    /// Pointer to the ANSI char-set C-string version of ChannelName that remains pinned in memory 
    /// during the lifespan of this object.
    /// </summary>
    public unsafe sbyte* ChannelNameChars
    {
        get
        {
            return m_channelNameChars;
        }
    }

    public override string ToString()
    {
        var s = new StringBuilder();

        // ChannelName@DeviceName -- what a string object should list on-screen
        var deviceName = m_deviceName is not null ? m_deviceName : "none";
        // A null name is shown as "none", so a null channel on a null device prints "none@none",
        // the same text as Blank.
        var channelName = m_channelName is not null ? m_channelName : "none";

        // Format is channel first, then device, as in "Ch1@Mixer".
        return s.Append(channelName).Append("@").Append(deviceName).ToString();
    }
}

/// <summary>
/// Represents an RENSAVIA67 audio subscription for a single channel stream.
/// </summary>
public class Rensavia67Subscription
{
    /// <summary>
    /// The GUID of the stream's SDP document (session description protocol document).
    /// </summary>
    private string m_sdpGuid;

    /// <summary>
    /// The slot of this audio stream within the SDP document (stream index of the channel sourced
    /// from the SDP GUID).
    /// </summary>
    private ushort m_slot;

    /// <summary>
    /// Constructor.
    /// </summary>
    public Rensavia67Subscription(string sdpGuid, ushort slot)
    {
        m_sdpGuid = sdpGuid;
        m_slot = slot;
    }

    /// <summary>
    /// The GUID of the stream's SDP document (session description protocol document).
    /// </summary>
    public string SdpGuid
    {
        get
        {
            return m_sdpGuid;
        }
    }

    /// <summary>
    /// The slot of this audio stream within the SDP document (stream index of the channel sourced
    /// from the SDP GUID).
    /// </summary>
    public ushort Slot
    {
        get
        {
            return m_slot;
        }
    }

    public override string ToString()
    {
        var s = new StringBuilder();
        // Format is slot first, then SDP GUID, matching the channel@device order of
        // DanteSubscription; a null GUID appends nothing and leaves a trailing "@".
        return s.Append(m_slot).Append("@").Append(m_sdpGuid).ToString();
    }
}

/// <summary>
/// Subscribe an RX channel to a specific RENSAVIA67 audio device/stream.
/// </summary>
public class Rensavia67SubscriptionRequest : RequestWithCallback<Rensavia67SubscriptionRequest>
{
    /// <summary>
    /// The RX channel on this computer to subscribe.
    /// </summary>
    private RxChannel m_rxChannel;

    /// <summary>
    /// The SDP GUID and slot to use as the subscription (source).
    /// </summary>
    private Rensavia67Subscription m_subscription;

    /// <summary>
    /// Constructor.
    /// </summary>
    public Rensavia67SubscriptionRequest(RxChannel rxChannel, Rensavia67Subscription subscription)
    {
        m_rxChannel = rxChannel;
        m_subscription = subscription;
    }

    /// <summary>
    /// The RX channel on this computer to subscribe.
    /// </summary>
    public RxChannel RxChannel
    {
        get
        {
            return m_rxChannel;
        }
    }

    /// <summary>
    /// The SDP GUID and slot to use as the subscription (source).
    /// </summary>
    public Rensavia67Subscription Subscription
    {
        get
        {
            return m_subscription;
        }
    }

    public override string ToString()
    {
        var s = new StringBuilder();
        // Builds "base[rx][subscription]" from the ToString of each part.
        s.Append(base.ToString()).Append("[").Append(m_rxChannel).Append("][")
                .Append(m_subscription).Append("]");

        return s.ToString();
    }

    /// <summary>
    /// Marks this request as a routing request.
    /// </summary>
    protected override bool IsRoutingRequestImpl()
    {
        return true;
    }
}

/// <summary>
/// Subscribe RX channels to specific Dante audio devices/channels in one batch.
/// </summary>
public class BatchDanteSubscriptionRequest : RequestWithCallback<BatchDanteSubscriptionRequest>, IDisposable
{
    // Size in bytes of one native dr_batch_subscription.
    private const ulong BatchSubscriptionSizeBytes = 66;

    // Map of subscriptions keyed by RX channel. Batches don't need to encompass EVERY channel in 
    // the system - only per device - as long as the Dante subscriptions are at least added 
    // properly (AddSubs) - existing subscriptions to the same RX channels will be removed.
    private Dictionary<RxChannel, DanteSubscription> m_subscriptionsByRxChannel;

    // Native pointer to the allocated batch memory
    private IntPtr m_pointerToBatch;

    /// <summary>
    /// Constructor.
    /// </summary>
    public BatchDanteSubscriptionRequest(Dictionary<RxChannel, DanteSubscription> subscriptions)
    {
        // The dictionary is kept by reference, not copied, so changes the caller makes later show
        // up in this request.
        m_subscriptionsByRxChannel = subscriptions;
        // Zero marks "nothing allocated"; DeallocateResources relies on it to skip the free.
        m_pointerToBatch = IntPtr.Zero;
    }

    /// <summary>
    /// Finalizer path: frees the native batch if Dispose was never called.
    /// </summary>
    ~BatchDanteSubscriptionRequest()
    {
        this.DeallocateResources();
    }

    public void Dispose()
    {
        Dispose(true);
        // After an explicit Dispose the batch is already freed, so the finalizer is skipped.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Map of subscriptions keyed by RX channel. Batches don't need to encompass EVERY channel in 
    /// the system - only per device - as long as the Dante subscriptions are at least added 
    /// properly (AddSubs) - existing subscriptions to the same RX channels will be removed.
    /// </summary>
    public Dictionary<RxChannel, DanteSubscription> SubscriptionsByRxChannel
    {
        get
        {
            return m_subscriptionsByRxChannel;
        }
    }

    public override string ToString()
    {
        var s = new StringBuilder();
        // Shows only the number of subscriptions so the text stays short for large batches.
        s.Append(base.ToString()).Append("[").Append(m_subscriptionsByRxChannel.Count).Append("]");

        return s.ToString();
    }

    /// <summary>
    /// Allocate native memory fit for the number of subscriptions that will be added to it, 
    /// releasing any memory allocated earlier by this object.
    /// 
    /// <param name="subscriptionsCount"> Number of subscriptions to create space for </param>
    /// <returns> Raw pointer to the native dr_batch in internal memory </returns>
    /// </summary>
    internal unsafe nint AllocateResources(int subscriptionsCount)
    {
        // Release any batch allocated earlier
        this.DeallocateResources();

        // How many bytes storage space do we need? 
        unchecked
        {
            var subscriptionsCapacity = (ulong)subscriptionsCount;
            // Clamps the byte count instead of letting it wrap: a count up to ulong.MaxValue / 66
            // is multiplied exactly (10 subscriptions give 660 bytes), anything larger asks for
            // ulong.MaxValue bytes. A negative count becomes a huge ulong after the cast and so
            // hits the clamp.
            var subscriptionsSizeBytes = subscriptionsCapacity <= ulong.MaxValue / BatchSubscriptionSizeBytes ? 
                subscriptionsCapacity * BatchSubscriptionSizeBytes : ulong.MaxValue;

            // Allocate.
            var ptr = (dr_batch_subscription*)API.InternalAlloc(subscriptionsSizeBytes);
            // The pointer is stored before returning so DeallocateResources, the finalizer or
            // Dispose can free it later; callers must not free the returned pointer themselves.
            m_pointerToBatch = new IntPtr(ptr);
        }        

        // Ready for pointer to be passed via internal function call!
        return m_pointerToBatch;
    }

    /// <summary>
    /// Marks this batch as a routing request, the same as the single RENSAVIA67 request.
    /// </summary>
    protected override bool IsRoutingRequestImpl()
    {
        return true;
    }

    /// <summary>
    /// Allows this object to deallocate like a destructor by the consumer calling Dispose.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
        // Both branches only release native memory, which is valid from either Dispose or the
        // finalizer because no managed object is touched.
        if (disposing)
        {
            // Release the native batch memory
            this.DeallocateResources();
        }
        else
        {
            // Otherwise, the process is ending so the destructor is being called by the garbage
            // collector.  Get rid of unmanaged resources but don't touch managed resources since
            // the GC object's target might have already been finalized.
            this.DeallocateResources();
        }
    }

    /// <summary>
    /// Frees the batch at most once: the pointer is reset to zero after freeing, so repeated calls
    /// from AllocateResources, Dispose and the finalizer are harmless.
    /// </summary>
    private unsafe void DeallocateResources()
    {
        // Release memory we have allocated
        if (m_pointerToBatch != IntPtr.Zero)
        {
            dr_batch_subscription* ptr = 
                (dr_batch_subscription*)m_pointerToBatch.ToPointer();

            // Memory from API.InternalAlloc is returned through API.InternalFree, the matching
            // call.
            API.InternalFree(ptr);

            m_pointerToBatch = IntPtr.Zero;
        }
    }
}
