/*
 * Maps each IO channel to the parameter stub built for it, and registers or unregisters those
 * stubs in a ProcessRegistryTree this class creates itself. JoinAspect builds the stub, then under
 * the lock it rejects a channel that is already present, records the stub and registers it.
 * UnregisterEditor looks up the stub, unregisters it and drops the entry. The lock covers both the
 * dictionary and the registry calls.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Class that tracks IO-channels and ties them to a <see cref="Parameter"/> with the
    /// correct <see cref="ParameterControl"/> type.
    /// </summary>
    sealed class MethodProviderRegistryTree
    {
        readonly object syncRoot = new object ();
        readonly Dictionary<PaneContextRegistryTree, ReferenceTypeStubLoader<Parameter>> parameters = new Dictionary<PaneContextRegistryTree, ReferenceTypeStubLoader<Parameter>> ();
        readonly ProcessRegistryTree registry;

        public MethodProviderRegistryTree (NetManager netManager, RegistryManagerRegistryTree profiler, ProjectProviderRegistryTree providerId)
        {
            this.registry = new ProcessRegistryTree (netManager, profiler, providerId);
        }

        public void JoinAspect (PaneContextRegistryTree channel)
        {
            // The stub is built before the lock is taken, so the lock covers only the map and
            // registry updates. If the channel turns out to be a duplicate, this stub is thrown
            // away.
            ReferenceTypeStubLoader<Parameter> parameter = EditorListRegistryTree.LoadControl(channel);

            lock (this.syncRoot) {
                if (this.parameters.ContainsKey (channel))
                    throw new ArgumentException ("Channel has previously been added already.", "channel");

                this.parameters[channel] = parameter;
                registry.InsertPane(channel.AllocateXmlFileAndTestStream, parameter);
            }
        }

        public bool UnregisterEditor (PaneContextRegistryTree channel)
        {
            ReferenceTypeStubLoader<Parameter> parameter;
            lock (this.syncRoot) {
                // An unknown channel returns false and leaves the registry untouched.
                if (!this.parameters.TryGetValue (channel, out parameter))
                    return false;

                registry.LoadControl(parameter);
                this.parameters.Remove (channel);
            }
            return true;
        }
    }
}
