/*
 * Takes a string list input, uses its first entry as a key to fetch related strings from the
 * supplied provider, and sends the key followed by those strings to the displays. Nothing is sent
 * when the input is not a string list, when its first entry is null or empty, or when no provider
 * was supplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante
{
    internal class DialogCollectionGroupAttribute : AssignerFunction
    {
        private readonly Func<string, IEnumerable<string>> subscriptionsProvider;

        public DialogCollectionGroupAttribute(Func<string, IEnumerable<string>> getSubscriptions)
            : base("DanteSubscriptionsFunction", AssignerRegularity.Response, 0, 0, DisplayAs.ValueText, null, InputValidity.List, OutputValidity.List, DisplayUnits.None, LedColourType.None, true)
        {
            subscriptionsProvider = getSubscriptions;
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is not StringListValueEventArgs stringListArgs)
            {
                return;
            }

            var firstValue = stringListArgs.StringListValue.FirstOrDefault();

            if (string.IsNullOrEmpty(firstValue))
            {
                return;
            }

            // With no provider, the null-conditional call gives null and the method ends below
            // without sending anything.
            var values = subscriptionsProvider?.Invoke(firstValue).ToList();

            if (values == null)
            {
                return;
            }

            // The key goes in front of the fetched strings, so key "A" with results ["x", "y"] is
            // sent as ["A", "x", "y"].
            values.Insert(0, firstValue);

            SendToDisplays(new StringListValueEventArgs(values));
        }
    }
}
