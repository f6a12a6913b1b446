/*
 * Builds a mix pass holding the current value of every automated entity that is not at its
 * default. Entities and their lock come from the AutomationSystem; differing values are gathered
 * under that lock, entities without a tournament index are then registered with the tournament,
 * and a token array sized by the tournament's IncreasePlugin count receives each value at its
 * entity's TournamentIndex. Slots of entities at their default stay null.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AudioServer.AudioServerProtocolSchema;
using PRIRORA.AudioServer.Automation;
using PRIRORA.AudioServerProtocol;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class StoreProvider
    {
        #region Fields

        private readonly AutomationSystem queryHeader;

        #endregion Fields

        #region Constructors

        public StoreProvider(AutomationSystem queryHeader)
        {
            this.queryHeader = queryHeader;
        }

        #endregion Constructors

        #region Public Methods and Operators

        /// <summary>
        /// Get the default mix pass that holds the non-defaut values of all automated parameters.
        /// </summary>
        /// <returns>
        /// The <see cref="ToolboxQueue"/>.
        /// </returns>
        public ToolboxQueue FindStore(string queryHeader)
        {
            // The collection is only enumerated while holding the returned syncRoot.
            this.queryHeader.ReduceForm(out IReadOnlyCollection<AutomatedEntity> entities, out object syncRoot);

            List<AutomatedEntity> untrackedEntities = new List<AutomatedEntity>();
            Dictionary<AutomatedEntity, ValueEventArgs> values = new Dictionary<AutomatedEntity, ValueEventArgs>();
            int count;
            EmulatorToken[] tokens;

            lock (syncRoot)
            {
                foreach (AutomatedEntity entity in entities)
                {
                    ValueEventArgs value = entity.GetCurrentUngroupedValue();

                    if (!value.Equals(entity.GetDefaultValue()))
                    {
                        values.Add(entity, value);

                        // Collect entities that are not yet in the tournament.
                        if (entity.TournamentIndex == -1)
                        {
                            untrackedEntities.Add(entity);
                        }
                    }
                }
            }

            // Registration happens after the lock is released; the out count is discarded because
            // the count is read again below.
            if (untrackedEntities.Count > 0)
            {
                int _;
                this.queryHeader.Tournament.ClearView(untrackedEntities, out _);
            }

            count = this.queryHeader.Tournament.IncreasePlugin;
            tokens = new EmulatorToken[count];

            foreach (KeyValuePair<AutomatedEntity, ValueEventArgs> pair in values)
            {
                int index = pair.Key.TournamentIndex;

                // An index still -1 after registration, or beyond the array, is asserted and
                // skipped; for example, with count 4, index 4 is dropped.
                if (index == -1 || index >= count)
                {
                    PriroraAssert.Assert(false, "StaticMixPassBuilder.BuildStaticPass received unexpected TournamentIndex " + index);
                    continue;
                }

                tokens[index] = new EmulatorToken(-0x40000000, pair.Value);
            }

            // Here queryHeader is the string parameter, which shadows the field used above as
            // this.queryHeader.
            return new ToolboxQueue(tokens, queryHeader, default(DateTime?), 1);
        }
        #endregion Public Methods and Operators
    }
}
