/*
 * Forwards prepare and value requests to one or more legend-or-value displayers by queueing them
 * on the shared TileBitmapValueLegendUpdater singleton. RequestPrepare has to come first, because
 * it stores a cloned copy of the latest prepare arguments. RequestDisplayValue drops values until
 * that copy exists, then queues each value with it and a flag saying whether the text is short
 * enough to show. The string generator built at construction is passed with every queued value and
 * is released on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DeviceManagement
{
    public class TileBitmapValueLegendDisplayer : IDisplayer, IDisposable
    {
        #region static data members...

        /// <summary>
        /// When no explicit displayable flag is given, a length hint below this count makes the
        /// value displayable: a hint of 249 qualifies and 250 does not.
        /// </summary>
        private const int MinTextDisplayLength = 250;

        #endregion

        #region instance data members...

        private readonly IReadOnlyList<IDisplaysLegendOrValue> legendOrValueDisplayers;
        private PrepareEventArgs lastArgs;
        private readonly ValueDisplayStringGenerator locStringGenerator;

        #endregion

        #region constructors...

        /// <summary>
        /// Wraps the single displayer in a one-element array so both constructors share the same
        /// setup.
        /// </summary>
        public TileBitmapValueLegendDisplayer(IDisplaysLegendOrValue legendOrValueDisplayer, AssignerControl originatingAssignerControl)
            : this(new[] { legendOrValueDisplayer }, originatingAssignerControl)
        {
        }

        public TileBitmapValueLegendDisplayer(IEnumerable<IDisplaysLegendOrValue> legendOrValueDisplayers,
            AssignerControl originatingAssignerControl)
        {
            // ToList takes a snapshot, so later changes to the caller's sequence do not change
            // which displayers receive requests.
            this.legendOrValueDisplayers = legendOrValueDisplayers.ToList();
            this.locStringGenerator = new ValueDisplayStringGenerator(originatingAssignerControl, false);
        }

        #endregion

        #region IDisplayer implementation...

        void IDisplayer.RequestPrepare(PrepareEventArgs args)
        {
            // A new clone is stored only when the incoming arguments differ from the stored ones,
            // but every displayer is still queued with the caller's own args.
            if (!args.Equals(lastArgs))
                lastArgs = (PrepareEventArgs)((AssignerArgs)args).Clone();
            foreach (IDisplaysLegendOrValue displaysLegendOrValue in legendOrValueDisplayers)
                Singleton<TileBitmapValueLegendUpdater>.Instance.QueueDisplayPrepareData(displaysLegendOrValue, args);
        }

        /// <summary>
        /// An explicit displayable value wins; otherwise the length hint decides, so a null hint
        /// means not displayable and a hint of 100 means displayable.
        /// </summary>
        void IDisplayer.RequestDisplayValue(ValueEventArgs args, bool? displayable, uint? lengthHint)
        {
            // Reads the field once, so the null check and every queued call use the same prepare
            // arguments.
            PrepareEventArgs preparedArgs = lastArgs;
            if (preparedArgs == null || args == null)
            {
                // Too early to display incoming value.
                return;
            }

            // Displayable can only be true for short strings.
            bool isLocDisplayable = displayable ?? lengthHint.HasValue && lengthHint.Value < MinTextDisplayLength;

            // Queue the value
            foreach (IDisplaysLegendOrValue displaysLegendOrValue in legendOrValueDisplayers)
                Singleton<TileBitmapValueLegendUpdater>.Instance.QueueDisplayValue(displaysLegendOrValue, locStringGenerator,
                    args, preparedArgs, isLocDisplayable);
        }

        #region implementation of IDisposable

        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            if (canDisposeManagedResources)
            {
                locStringGenerator.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion
    }
}
