/*
 * Exposes the interop-mode flag held by the AssistantDesigner singleton as one shared MEF export,
 * and re-raises that singleton's firstTimer event as InteropModeChanged, with this object as
 * sender.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.ConsoleIO;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    [Export(typeof(IProvidesInteropMode))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AddinEventArgs : IProvidesInteropMode
    {
        private AddinEventArgs()
        {
            Singleton<AssistantDesigner>.Instance.firstTimer += HandleInteropModeChanged;
        }

        bool IProvidesInteropMode.InInteropMode => Singleton<AssistantDesigner>.Instance.ViewStore;

        public event EventHandler InteropModeChanged;

        private void OnInteropModeChanged()
        {
            // Copying the delegate first stops an unsubscribe on another thread, between the null
            // check and the call, from causing a null reference.
            var handler = InteropModeChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

        private void HandleInteropModeChanged(object sender, EventArgs e)
        {
            OnInteropModeChanged();
        }
    }
}
