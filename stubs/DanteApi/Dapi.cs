// Stand-in for the native Dante API library: its context (dapi), the runtime that drives it, result
// texts and timing. Nothing happens between runtime steps: changes are queued, and each
// dante_runtime_process_with_sockets lets every object of that context move on one step and then
// makes the queued callbacks, on the calling thread, as the library does from its event loop.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

/// <summary>
/// A library context: the runtime, the domain handler and every object made through it.
/// </summary>
internal sealed class Dapi : NativeObject
{
    public Dapi()
    {
        Runtime = new Runtime(this);
    }

    public Runtime Runtime { get; }

    public DomainHandler DomainHandler { get; set; }

    public List<DapiObject> Children { get; } = new List<DapiObject>();

    public override void Release()
    {
        foreach (DapiObject child in Children.ToArray())
            child.Release();
        DomainHandler?.Release();
        Runtime.Release();
        base.Release();
    }
}

/// <summary>
/// An object made through a library context; it moves on, if it has to, once per runtime step.
/// </summary>
internal abstract class DapiObject : NativeObject
{
    protected DapiObject(Dapi dapi)
    {
        Dapi = dapi;
        dapi.Children.Add(this);
    }

    public Dapi Dapi { get; }

    public virtual void Step()
    {
    }

    public override void Release()
    {
        Dapi.Children.Remove(this);
        base.Release();
    }
}

/// <summary>
/// The runtime of a context: the callbacks queued for its next step.
/// </summary>
internal sealed class Runtime : NativeObject
{
    private readonly Queue<Action> m_callbacks = new Queue<Action>();

    public Runtime(Dapi dapi)
    {
        Dapi = dapi;
    }

    public Dapi Dapi { get; }

    public bool HasCallbacks => m_callbacks.Count > 0;

    public void Post(Action callback)
    {
        m_callbacks.Enqueue(callback);
    }

    /// <summary>
    /// Lets every object move on one step and hands back the callbacks that are due.
    /// </summary>
    public Action[] Step()
    {
        foreach (DapiObject child in Dapi.Children.ToArray())
            child.Step();
        Action[] due = m_callbacks.ToArray();
        m_callbacks.Clear();
        return due;
    }
}

public static unsafe partial class DanteApi
{
    internal const uint AUD_SUCCESS = 0;
    internal const uint AUD_ERR_INVALIDPARAMETER = 3;
    internal const uint AUD_ERR_INVALIDSTATE = 5;
    internal const uint AUD_ERR_NOMEMORY = 6;
    internal const uint AUD_ERR_NOTFOUND = 11;

    /// <summary>
    /// How long a runtime with nothing queued lets its caller wait, in microseconds.
    /// </summary>
    private const int IdleTimeoutUs = 1000000;

    private static readonly Stopwatch s_clock = Stopwatch.StartNew();

    public static uint dapi_new(dapi** api)
    {
        if (api == null)
            return AUD_ERR_INVALIDPARAMETER;
        lock (NativeObject.Sync)
        {
            *api = (dapi*)new Dapi().Handle;
        }
        return AUD_SUCCESS;
    }

    public static void dapi_delete(dapi* api)
    {
        lock (NativeObject.Sync)
        {
            NativeObject.Find<Dapi>(api)?.Release();
        }
    }

    public static dante_runtime* dapi_get_runtime(dapi* api)
    {
        Dapi found = NativeObject.Find<Dapi>(api);
        return found != null ? (dante_runtime*)found.Runtime.Handle : null;
    }

    /// <summary>
    /// The stand-in has no sockets; the timeout is zero while callbacks are queued.
    /// </summary>
    public static uint dante_runtime_get_sockets_and_timeout(dante_runtime* runtime, dante_sockets* sockets, timeval* timeout)
    {
        Runtime found = NativeObject.Find<Runtime>(runtime);
        if (found == null || sockets == null || timeout == null)
            return AUD_ERR_INVALIDPARAMETER;
        lock (NativeObject.Sync)
        {
            sockets->n = 0;
            sockets->read_fds.fd_count = 0;
            int timeoutUs = found.HasCallbacks ? 0 : IdleTimeoutUs;
            timeout->tv_sec = timeoutUs / 1000000;
            timeout->tv_usec = timeoutUs % 1000000;
        }
        return AUD_SUCCESS;
    }

    public static uint dante_runtime_process_with_sockets(dante_runtime* runtime, dante_sockets* sockets)
    {
        Runtime found = NativeObject.Find<Runtime>(runtime);
        if (found == null)
            return AUD_ERR_INVALIDPARAMETER;
        Action[] due;
        lock (NativeObject.Sync)
        {
            due = found.Step();
        }
        foreach (Action callback in due)
            callback();
        return AUD_SUCCESS;
    }

    public static uint aud_utime_get_for_timing(timeval* time)
    {
        if (time == null)
            return AUD_ERR_INVALIDPARAMETER;
        long elapsedUs = s_clock.ElapsedTicks / (Stopwatch.Frequency / 1000000);
        time->tv_sec = (int)(elapsedUs / 1000000);
        time->tv_usec = (int)(elapsedUs % 1000000);
        return AUD_SUCCESS;
    }

    /// <summary>
    /// Writes the text for a result into the caller's buffer (at least 64 bytes) and returns it.
    /// </summary>
    public static sbyte* aud_error_message(uint error, sbyte* buffer)
    {
        if (buffer == null)
            return null;
        byte[] text = Encoding.ASCII.GetBytes(error == AUD_SUCCESS ? "success" : "error " + error);
        for (int i = 0; i < text.Length; ++i)
            buffer[i] = (sbyte)text[i];
        buffer[text.Length] = 0;
        return buffer;
    }
}
