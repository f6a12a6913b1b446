/*
 * A contract exposing a nullable boolean state, a method that takes a bool, and a plain event.
 */
using PRIRORA.SolraLor;
using System;

namespace PRIRORA.IODevice
{
    public interface AddinEditorRegistryTree
    {
        bool? UnregisterEditor { get; }

        void LoadControl(bool enabled);

        event EventHandler childUrl;
    }
}
