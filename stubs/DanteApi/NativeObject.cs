// Stand-in for the native Dante API library: the bookkeeping behind its handles. Every object the
// library hands out (dapi, browse, device, client, ...) is a NativeObject whose handle is a small
// block of unmanaged memory that callers only pass back; the texts and structs it returns by pointer
// live in unmanaged memory owned by the object until it is released.

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal abstract unsafe class NativeObject
{
    /// <summary>
    /// Guards every object of the stand-in. Callbacks are made without holding it.
    /// </summary>
    internal static readonly object Sync = new object();

    private static readonly Dictionary<IntPtr, NativeObject> s_objects = new Dictionary<IntPtr, NativeObject>();

    private readonly List<IntPtr> m_allocations = new List<IntPtr>();
    private readonly Dictionary<string, IntPtr> m_texts = new Dictionary<string, IntPtr>();

    protected NativeObject()
    {
        Handle = Marshal.AllocHGlobal(16);
        s_objects.Add(Handle, this);
    }

    public IntPtr Handle { get; }

    public bool IsReleased { get; private set; }

    /// <summary>
    /// The live object of this type behind a handle, or null for null, released or foreign handles.
    /// </summary>
    public static T Find<T>(void* handle) where T : NativeObject
    {
        lock (Sync)
        {
            return s_objects.TryGetValue(new IntPtr(handle), out NativeObject found) ? found as T : null;
        }
    }

    /// <summary>
    /// A NUL-terminated copy of the text that stays valid until the object is released; null for null.
    /// </summary>
    internal sbyte* Text(string text)
    {
        if (text == null)
            return null;
        if (!m_texts.TryGetValue(text, out IntPtr copy))
        {
            copy = Marshal.StringToHGlobalAnsi(text);
            m_texts.Add(text, copy);
        }
        return (sbyte*)copy;
    }

    /// <summary>
    /// An unmanaged copy of the value that stays valid until the object is released.
    /// </summary>
    internal T* Keep<T>(T value) where T : unmanaged
    {
        var copy = (T*)Marshal.AllocHGlobal(sizeof(T));
        *copy = value;
        m_allocations.Add(new IntPtr(copy));
        return copy;
    }

    public virtual void Release()
    {
        if (IsReleased)
            return;
        IsReleased = true;
        s_objects.Remove(Handle);
        foreach (IntPtr allocation in m_allocations)
            Marshal.FreeHGlobal(allocation);
        foreach (IntPtr text in m_texts.Values)
            Marshal.FreeHGlobal(text);
        Marshal.FreeHGlobal(Handle);
    }
}
