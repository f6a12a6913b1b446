/*
 * An assigner function that takes a string-list input and treats its first entry as a channel
 * name. It looks up that channel's aliases through an optional provider and sends the channel name
 * followed by its aliases to the displays. Nothing is sent if the input has another type, if the
 * first entry is null or empty, if no provider is set, or if the provider returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Defines a function which, given a channel name, sends that name followed by its aliases to the displays.
    /// </summary>
    internal class ReferenceTableDatabaseEditor : AssignerFunction
    {
        #region Fields

        /// <summary>
        /// Optional; when absent, every input is dropped.
        /// </summary>
        private readonly Func<string, IEnumerable<string>?>? _aliasProvider;

        #endregion


        #region Constructor

        /// <summary>
        /// Initialises a new instance.
        /// </summary>
        public ReferenceTableDatabaseEditor(Func<string, IEnumerable<string>?>? aliasProvider)
            :
                base(@"DanteSubscriptionsFunction", AssignerRegularity.Graph10FPS, 0, 0, DisplayAs.FunctionDanteSubscriptions, null, InputValidity.List, OutputValidity.List, DisplayUnits.None, LedColourType.Default, true)
        {
            _aliasProvider = aliasProvider;
        }

        #endregion


        #region Methods

        protected override void Input(ValueEventArgs e)
        {
            // Inputs of any other value type are ignored.
            if (!(e is StringListValueEventArgs valueEventArgs))
            {
                return;
            }

            // Only the first entry is used; an empty list yields null, which the next check
            // rejects.
            string unsubscribedChannel = valueEventArgs.StringListValue.FirstOrDefault();
            if (string.IsNullOrEmpty(unsubscribedChannel))
            {
                return;
            }

            // ToList builds a new list, so the Insert below never modifies the provider's own
            // collection.
            List<string>? aliasesInformationArray = _aliasProvider?.Invoke(unsubscribedChannel)?.ToList();
            if (aliasesInformationArray == null)
            {
                return;
            }

            // prepend the channel name
            aliasesInformationArray.Insert(0, unsubscribedChannel);

            // 'broadcast' the message
            SendToDisplays(new StringListValueEventArgs(aliasesInformationArray));
        }

        #endregion
    }
}
