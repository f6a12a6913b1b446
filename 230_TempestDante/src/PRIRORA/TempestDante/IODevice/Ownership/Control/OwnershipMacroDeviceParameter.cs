/*
 * Base class for macro parameters that apply one ownership change across a set of registered
 * ownership contexts. Subclasses decide, for each context, whether it needs considering and how to
 * change it. Fire applies ModifyOwnership to each context that needs it. Registering subscribes to
 * each context's local state updates, and every update recomputes canRun and the parameter's
 * read-only flag. syncRoot guards both the context set and canRun.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Ownership.Control
{
    /// <summary>
    /// Base class for Ownership based macros.
    /// </summary>
    public abstract class OwnershipMacroDeviceParameter : MacroDeviceParameter
    {
        #region Attributes

        private readonly object syncRoot = new object();
        private readonly HashSet<IOwnershipContext> registeredContexts = new HashSet<IOwnershipContext>();
        /// <summary>
        /// True only when at least one context is registered and none of them needs considering.
        /// This value is what gets passed to UpdateReadOnly.
        /// </summary>
        private bool canRun;

        #endregion

        protected OwnershipMacroDeviceParameter(ParameterContext context) : base(context) { }

        /// <summary>
        /// HandleCanRunUpdate and RefreshValue run once per call, after the lock is released,
        /// whatever the number of contexts passed.
        /// </summary>
        public void RegisterOwnershipContexts(params IOwnershipContext[] ownershipContexts) {
            lock (syncRoot) {
                registeredContexts.AddRange(ownershipContexts);
                foreach (var ownershipContext in ownershipContexts)
                    ownershipContext.LocalOwnershipStateParameter.ValueUpdated += OwnershipUpdated;
            }

            HandleCanRunUpdate();
            RefreshValue();
        }

        protected sealed override void Fire() {
            lock (syncRoot) {
                // When canRun is true, every registered context fails ShouldConsider, so nothing
                // would be modified. When no contexts are registered, canRun stays false and the
                // loop runs over an empty set.
                if (canRun) return;
                // ModifyOwnership runs while the lock is held. If a state update is raised
                // synchronously on this thread, the handler can re-enter HandleCanRunUpdate,
                // because C# lock is reentrant for the same thread.
                foreach (var context in registeredContexts.Where(ShouldConsider)) ModifyOwnership(context);
            }
        }

        protected abstract bool ShouldConsider(IOwnershipContext ownershipContext);
        protected abstract void ModifyOwnership(IOwnershipContext ownershipContext);

        private void HandleCanRunUpdate() {
            lock (syncRoot) {
                // Example for the release macro, with one LocalHost context and one Unowned
                // context. The LocalHost one needs considering, so newCanRun is false. After that
                // context becomes Unowned, its update makes newCanRun true.
                bool newCanRun = registeredContexts.Count != 0 && registeredContexts.All(ShouldNotConsider);

                // Returning when the value is unchanged keeps UpdateReadOnly from being called on
                // every state update.
                if (newCanRun == canRun) return;

                UpdateReadOnly(this, newCanRun, true);
                canRun = newCanRun;
            }
        }

        private void OwnershipUpdated(object sender, ParameterValueEventArgs<OwnershipState> e) { HandleCanRunUpdate(); }

        /// <summary>
        /// Unsubscribes from every context and clears the set. base.Dispose runs in finally, even
        /// if unsubscribing throws.
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    lock (syncRoot) {
                        foreach (var context in registeredContexts)
                            context.LocalOwnershipStateParameter.ValueUpdated -= OwnershipUpdated;

                        registeredContexts.Clear();
                    }
                }
            } finally { base.Dispose(disposing); }
        }

        private bool ShouldNotConsider(IOwnershipContext ownershipContext) { return ShouldConsider(ownershipContext) == false; }
    }
}
