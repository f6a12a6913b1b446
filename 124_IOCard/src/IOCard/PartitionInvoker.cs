/*
 * Describes a fixed set of five parameters, each pairing a memory stream slot with a PluginContext
 * and a flag, and turns that set into loader definitions. AttachContext asks the loader for one
 * parameter per entry, named after its PluginContext, and returns them keyed by that context. The
 * contexts in the table must stay distinct, because ToDictionary throws on a duplicate key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IOCard
{
    internal struct PartitionInvoker
    {
        private readonly MenuItemStream childHandler;
        private readonly PluginContext sessionPosition;
        private readonly bool idInstance;
        private static Func<PartitionInvoker, PluginContext> containerInstance;

        private PartitionInvoker(MenuItemStream childHandler, PluginContext sessionPosition, bool idInstance)
        {
            this.childHandler = childHandler;
            this.sessionPosition = sessionPosition;
            this.idInstance = idInstance;
        }

        /// <summary>
        /// All five entries pass false as the flag, so every definition built from them gets false
        /// for both LoadIcon flags.
        /// </summary>
        private static readonly PartitionInvoker[] userDataAvailable =
            new[]
                {
                    new PartitionInvoker(MenuItemStream.userDataAvailable, PluginContext.PhantomPower, false),
                    new PartitionInvoker(MenuItemStream.containerInstance, PluginContext.Attention, false),
                    new PartitionInvoker(MenuItemStream.nameHandle, PluginContext.Pad, false),
                    new PartitionInvoker(MenuItemStream.firstVersion, PluginContext.HpfIn, false),
                    new PartitionInvoker(MenuItemStream.nameLength, PluginContext.Limiter, false)
                };

        public MenuItemStream RebuildStore
        {
            get { return childHandler; }
        }

        public PluginContext AttachAssistant
        {
            get { return sessionPosition; }
        }

        public bool DisconnectServer
        {
            get { return idInstance; }
        }

        public static Dictionary<PluginContext, MenuSerializer> AttachContext(DeploymentLoader childHandler)
        {
            return userDataAvailable.ToDictionary
                (
                    containerInstance ??
                    (containerInstance = CloseConfig),
                    sessionPosition =>
                    childHandler.LoadIcon(sessionPosition.AttachAssistant.ToString(), sessionPosition.RebuildStore,
                        sessionPosition.DisconnectServer, false));
        }

        private static PluginContext CloseConfig(PartitionInvoker childHandler)
        {
            return childHandler.AttachAssistant;
        }
    }
}
