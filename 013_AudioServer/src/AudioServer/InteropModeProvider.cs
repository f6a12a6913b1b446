/*
 * Exposes interop mode as a shared MEF export. The flag is read live from the AssistantDesigner
 * singleton's ViewStore, and each firstTimer event from that singleton is re-raised as
 * InteropModeChanged with this provider as sender. The subscription is made once, in the
 * constructor, when the container builds the single shared instance.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using PRIRORA.ConsoleIO;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    [Export(typeof (IProvidesInteropMode))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class InteropModeProvider : IProvidesInteropMode
    {
        #region Data members

        /// <summary>
        /// Backing delegate for InteropModeChanged, written only through the compare-and-swap loops
        /// in the event accessors.
        /// </summary>
        private EventHandler _interopModeChangedEvent;

        #endregion

        #region Constructors

        private InteropModeProvider()
        {
            Singleton<AssistantDesigner>.Instance.firstTimer += OnInteropModeSourceChanged;
        }

        #endregion

        #region IProvidesInteropMode

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        bool IProvidesInteropMode.InInteropMode
            => Singleton<AssistantDesigner>.Instance.ViewStore;

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public event EventHandler InteropModeChanged
        {
            add
            {
                var original = _interopModeChangedEvent;
                EventHandler comparand;

                // Lock-free add. The loop combines onto a snapshot and publishes it only if the
                // field still holds that snapshot. If another thread changed the field in between,
                // CompareExchange returns the newer value and the loop retries with it, so no
                // concurrent subscription is lost.
                do
                {
                    comparand = original;

                    var result = (EventHandler) Delegate.Combine(comparand, value);
                    original = Interlocked.CompareExchange(ref _interopModeChangedEvent, result, comparand);
                }
                while (original != comparand);
            }

            remove
            {
                var original = _interopModeChangedEvent;
                EventHandler comparand;

                do
                {
                    comparand = original;

                    // Delegate.Remove returns null once the last handler is gone, and the raise
                    // method's null check covers that case.
                    var result = (EventHandler) Delegate.Remove(comparand, value);
                    original = Interlocked.CompareExchange(ref _interopModeChangedEvent, result, comparand);
                }
                while (original != comparand);
            }
        }

        #endregion

        #region Methods

        /// <summary>Sends InteropModeChangedEvent.</summary>
        private void RaiseInteropModeChanged()
        {
            // The field is read once, so a handler removed concurrently may still receive this
            // raise.
            _interopModeChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        #region Event handlers

        private void OnInteropModeSourceChanged(object sender, EventArgs e)
        {
            RaiseInteropModeChanged();
        }

        #endregion

        #endregion
    }
}
