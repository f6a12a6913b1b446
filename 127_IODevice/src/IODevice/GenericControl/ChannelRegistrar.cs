/*
 * Keeps the parameter set for each channel, obtained from TreeNodeStack.AttachAssistant, and
 * registers or unregisters it through a single PathEventArgs helper built from the network, memory
 * and resolver. Add and Remove both run under one lock, so the dictionary and the helper's
 * registrations change together.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using DotParameter = PRIRORA.SolraLor.Parameters.Parameter;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Registers the parameters of individual channels with the network.
    /// </summary>
    internal sealed class ChannelRegistrar
    {
        #region Private Fields

        // Helper class providing memory registration for the channels.
        private readonly PathEventArgs registrar;

        private readonly object syncRoot = new object();

        // Registered parameters, by channel.
        private readonly Dictionary<FileTable, FormTablePaneSite<DotParameter>> channels = new Dictionary<FileTable, FormTablePaneSite<DotParameter>>();
        #endregion

        public ChannelRegistrar(IManagesNetwork network, BuilderTree memory, NodeResolver resolver)
        {
            registrar = new PathEventArgs(network, memory, resolver);
        }

        public void Add(FileTable channel)
        {
            // The parameters are fetched before the lock is taken, so this call runs even when the
            // channel later turns out to be a duplicate.
            var parameters = TreeNodeStack.AttachAssistant(channel);
            lock (syncRoot)
            {
                if (channels.ContainsKey(channel))
                {
                    throw new ArgumentException("Channel has previously been added already.", "channel");
                }
                channels[channel] = parameters;
                registrar.RebuildStore(channel.AllocatePage, parameters);
            }
        }

        public bool Remove(FileTable channel)
        {
            lock (syncRoot)
            {
                FormTablePaneSite<DotParameter> parameters;
                // Removing a channel that is unknown or already removed returns false and changes
                // nothing. On removal, the stored parameter set is passed to the helper rather
                // than a freshly built one.
                if (!channels.TryGetValue(channel, out parameters))
                {
                    return false;
                }
                registrar.AttachAssistant(parameters);
                channels.Remove(channel);
            }
            return true;
        }
    }
}
