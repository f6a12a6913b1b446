using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// This class links effects together so that a tempo delay change on one of them
    /// is passed on to all the others.
    /// </summary>
    internal class ConfigHelper
    {
        private readonly HashSet<FormResolver> linkedEffects = new HashSet<FormResolver>();
        private readonly object syncRoot = new object();

        // ReSharper disable UnusedAutoPropertyAccessor.Local
        private static readonly SeverityTraceSource logger =
            new SeverityTraceSource("EffectsRackTempoDelayLinker");
        // ReSharper restore UnusedAutoPropertyAccessor.Local

        #region Public methods

        /// <summary>
        /// This method adds the <see cref="FormResolver"/> to the linked effects.
        /// </summary>
        /// <param name="effect">The effect to link.</param>
        public void CleanAspect(FormResolver effect)
        {
            lock (syncRoot)
            {
                // A duplicate is logged and not subscribed twice, so one change never notifies the
                // same effect twice.
                if (linkedEffects.Add(effect))
                {
                    effect.rootCaption += OnTempoDelayChanged;
                }
                else
                {
                    logger.TraceEvent(
                        TraceEventType.Error, 0, "Failed to add linked delay for {0}.", effect);
                }
            }
        }

        /// <summary>
        /// This method adds <see cref="FormResolver"/>s to the linked effects.
        /// </summary>
        /// <param name="effects">The effects to link.</param>
        public void SortVector(IEnumerable<FormResolver> effects)
        {
            foreach (FormResolver rackEffect in effects)
            {
                CleanAspect(rackEffect);
            }
        }

        /// <summary>
        /// This method removes the <see cref="FormResolver"/> from the linked effects.
        /// </summary>
        /// <param name="effect">The effect to unlink.</param>
        public void DisposeGroup(FormResolver effect)
        {
            lock (syncRoot)
            {
                // Unsubscribed before the set check, so removing an effect that was never linked
                // is only logged.
                effect.rootCaption -= OnTempoDelayChanged;
                if (!linkedEffects.Remove(effect))
                {
                    logger.TraceEvent(
                        TraceEventType.Error, 0, "Failed to remove linked delay for {0}.", effect);
                }
            }
        }

        /// <summary>
        /// This method removes <see cref="FormResolver"/>s from the linked effects.
        /// </summary>
        /// <param name="effects">The effects to unlink.</param>
        public void QuoteActivity(IEnumerable<FormResolver> effects)
        {
            foreach (FormResolver rackEffect in effects)
            {
                DisposeGroup(rackEffect);
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Called by <see cref="FormResolver"/>s when their delay changes.
        ///
        /// This in turn calls the other linked <see cref="FormResolver"/>s to tell them the new
        /// delay value.
        /// </summary>
        /// <param name="sender">The object that triggered the changed event.</param>
        /// <param name="changeEvent">
        /// Required to extract the new delay value.
        /// </param>
        private void OnTempoDelayChanged(object sender, TempoDelayEventArgs changeEvent)
        {
            // Linq to filter out self notification but map all other objects in the set (except self).
            FormResolver[] otherEffects;
            lock (syncRoot)
            {
                // Copied under the lock and notified outside it, so handlers that link or unlink
                // effects do not deadlock or change the set while it is enumerated.
                otherEffects = linkedEffects.Where(x => x != sender).ToArray();
            }

            NotifyLinkedEffects(otherEffects, changeEvent.TempoDelay);
        }

        private void NotifyLinkedEffects(FormResolver[] effects, double tempoDelay)
        {
            foreach (FormResolver linkedEffect in effects)
            {
                // If GenerateResource raises rootCaption again, the change goes round the others
                // once more; this relies on that handler not firing for an unchanged delay.
                linkedEffect.GenerateResource(tempoDelay);
            }
        }
        #endregion Private methods
    }
}
