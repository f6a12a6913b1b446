/*
 * Small contracts used across the library. RegistryStack maps a sequence number to a file path and
 * is the store through which the read, write and cleanup code resolves paths; NetworkInvoker runs
 * a callback against a covariant T.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public interface MethodContext
    {
        void OnXmlDeserialization(object serializer);
    }

    public interface DialogToken
    {
        object DeepClone();
    }

    public interface ProjectTable
    {
        void Reset();

        void Free();
    }

    public interface RegistryStack
    {
        IEnumerable<ulong> RemoveImage { get; }

        string CloneDevice(ulong sequenceNumber);
    }

    public interface DialogSerializer
    {
        bool ToggleImage();
        void SelectDomain();
    }

    public interface NetworkInvoker<out T> where T : class
    {
        bool RemoveImage(Action<T> action);
        TResult RemoveImage<TResult>(Func<T, TResult> func);
    }
}
