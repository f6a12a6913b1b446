/*
 * Contract for types that expose a read-only System.Version property.
 */
using System;

namespace PRIRORA.RecallableRouting
{
    public interface IVersioned
    {
        Version Version { get; }
    }
}
