/*
 * Coordinates a group of PluginStream members so that switching one on switches the others off,
 * with an optional default member. Each member registers itself through DisconnectServer when it
 * is constructed. Every request to change a member's bool value is decided in CloseConfig, which
 * may push values to other members through ExitStream.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class MenuItemDesigner
    {
        /// <summary>
        /// Guard that is set while CloseConfig is deciding; a nested call that arrives while it is
        /// set may only switch a member off.
        /// </summary>
        private bool sessionPosition;
        private PluginStream idInstance;
        /// <summary>
        /// Flag that allows members to be switched off. AttachAssistant sets it on its own, and
        /// AttachContext sets it together with the default member.
        /// </summary>
        private bool userDataAvailable;
        private readonly List<PluginStream> childHandler = new List<PluginStream>();

        public MenuItemDesigner()
        {
            userDataAvailable = false;
        }

        public IEnumerable<PluginStream> OrderDisk
        {
            get { return childHandler; }
        }

        private void RebuildStore()
        {
        }

        public void AttachAssistant()
        {
            userDataAvailable = true;
        }

        public void DisconnectServer(PluginStream childHandler)
        {
            this.childHandler.Add(childHandler);
        }

        public void AttachContext(PluginStream childHandler)
        {
            idInstance = childHandler;
            AttachAssistant();
        }

        internal void CloseConfig(PluginStream childHandler, bool sessionPosition, out bool idInstance)
        {
            if (this.sessionPosition)
            {
                // Within a decision already in progress, a switch-off is allowed and a switch-on
                // is refused.
                idInstance = !sessionPosition;
            }
            else
            {
                this.sessionPosition = true;

                if (sessionPosition)
                {
                    // Each other member that is on is told to switch off; for example, with A on
                    // and B requested on, A receives False.
                    foreach (PluginStream sp in this.childHandler)
                    {
                        if (sp != childHandler && sp.OrderAddin.BoolValue)
                        {
                            sp.ExitStream(BoolValueEventArgs.False, true);
                        }
                    }
                    idInstance = true;
                    this.sessionPosition = false;
                }
                else
                {
                    // The request is allowed when the flag is set and the member is not the
                    // default. If a default exists and no other member is on, the default is
                    // switched on. The guard is cleared first so that this call is not held by it.
                    if (userDataAvailable && childHandler != this.idInstance)
                    {
                        this.sessionPosition = false;

                        if (this.idInstance != null)
                        {
                            if (!this.childHandler.Any(tsp => tsp != childHandler && tsp.OrderAddin.BoolValue))
                            {
                                this.idInstance.ExitStream(BoolValueEventArgs.True, true);
                            }
                        }
                        idInstance = true;
                    }
                    else
                    {
                        // The request is refused when the flag is unset or when it comes from the
                        // default member itself.
                        idInstance = false;
                        this.sessionPosition = false;
                    }
                }
            }
        }
    }
}
