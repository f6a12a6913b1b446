/*
 * Declares five interfaces with no implementation: reset and free, callbacks over a value, ulong
 * IDs with a string lookup, deep cloning, and taking an object.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public interface ActionContext{
        void Reset ();
        void Free ();
    }
    /// <summary>
    /// The out modifier lets a provider of a derived type stand in for a provider of its base type.
    /// </summary>
    public interface ActivityProvider<out T> where T: class {
        bool RebuildDeployment(Action<T> p0);
        T0 RebuildDeployment<T0>(Func<T, T0> p0);
    }
    public interface ClientService {
        IEnumerable<ulong> RebuildDeployment { get; }
        string DisposeAspect(ulong uScsiSrbId);
    }
    public interface DatabaseResolver{
        object DeepClone();
    }
    public interface StoreProvider
    {
        void RebuildDeployment(Object p0);
    }
}
