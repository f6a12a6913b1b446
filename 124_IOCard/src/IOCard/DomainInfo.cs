/*
 * Extension methods on QueueDesigner that treat the channels of all HostedIOCards as one flat
 * list, card by card and then channel by channel within each card. The read methods either flatten
 * the channel editors themselves or map each editor to a settings snapshot through
 * RemoveActivator. The write methods take a flat index, find the editor at that position with
 * ItemAt and apply settings to it through IncreaseVector. SaveOptions and UnregisterOutline pick
 * the channel kind from the runtime type of the settings object and forward to the matching typed
 * write method.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IOCard
{
    public static class DomainInfo
    {
        /// <summary>
        /// Flattening follows card order, so two cards with 2 and 3 ADCs yield 5 editors, the first
        /// card's two coming first. The DAC, Rensavia input and Rensavia output variants below work
        /// the same way, and none of them checks for null cards or null collections.
        /// </summary>
        public static IEnumerable<EditorSettings<PRIRORA.NetworkTypes.IODevice.AdcSettings>> ClearPlugin(this QueueDesigner input)
        {
            return input.HostedIOCards.SelectMany(card => card.Adcs);
        }

        public static IEnumerable<EditorSettings<PRIRORA.NetworkTypes.IODevice.DacSettings>> QuoteStub(this QueueDesigner input )
        {
            return input.HostedIOCards.SelectMany(card => card.Dacs);
        }

        public static IEnumerable<EditorSettings<PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings>> ExtractTextFile(this QueueDesigner input)
        {
            return input.HostedIOCards.SelectMany(card => card.RensaviaInputPairs);
        }

        public static IEnumerable<EditorSettings<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings>> SelectIcon(this QueueDesigner input)
        {
            return input.HostedIOCards.SelectMany(card => card.RensaviaOutputPairs);
        }

        public static IEnumerable<IODevice.VectorDictionary> ShowDatabase(this QueueDesigner input)
        {
            return input.HostedIOCards.SelectMany(card => card.QuoteDirectory);
        }

        public static IEnumerable<IODevice.VectorDictionary> ToggleDevice(this QueueDesigner input)
        {
            return input.HostedIOCards.SelectMany(card => card.ExtractDeployment);
        }

        /// <summary>
        /// Hands the two flattened container sequences to DeployCommand, ShowDatabase's first and
        /// ToggleDevice's second, and returns its result.
        /// </summary>
        public static IEnumerable<IODevice.VectorDictionary> QuoteDeployment(this QueueDesigner input)
        {
            return Utils.AssemblyContextAspectToken.DeployCommand(new[] { input.ShowDatabase(), input.ToggleDevice() });
        }

        /// <summary>
        /// The four snapshot readers share this method. Enumeration stops at the first null card
        /// rather than skipping it, so cards after a null are never read. A null channel collection
        /// becomes an empty one, so that card contributes nothing. RemoveActivator returns null for
        /// a disposed DAC editor, so the result can hold null entries. The query is deferred and
        /// reads the cards' current state each time it is enumerated.
        /// </summary>
        private static IEnumerable<T> SelectSettings<T>(this QueueDesigner input, System.Func<FileType, IEnumerable<EditorSettings<T>>> selector)
        {
            return input
                .HostedIOCards
                .TakeWhile(card => card != null)
                .Select(card => selector(card) ?? Enumerable.Empty<EditorSettings<T>>())
                .TakeWhile(settings => settings != null)
                .SelectMany(settings => settings.Select(setting => setting.RemoveActivator));
        }

        /// <summary>
        /// Snapshot counterpart of ClearPlugin: it returns settings objects instead of editors, in
        /// the same flat order.
        /// </summary>
        public static IEnumerable<PRIRORA.NetworkTypes.IODevice.AdcSettings> SaveDialog(this QueueDesigner input)
        {
            return input.SelectSettings<PRIRORA.NetworkTypes.IODevice.AdcSettings>( card => card.Adcs );
        }

        public static IEnumerable<PRIRORA.NetworkTypes.IODevice.DacSettings> GenerateSelection(this QueueDesigner input)
        {
            return input.SelectSettings<PRIRORA.NetworkTypes.IODevice.DacSettings>(card => card.Dacs);
        }

        public static IEnumerable<PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings> CheckForm(this QueueDesigner input)
        {
            return input.SelectSettings<PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings>(card => card.RensaviaInputPairs );
        }

        public static IEnumerable<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings> ReduceAssembly(this QueueDesigner input)
        {
            return input.SelectSettings<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings>(card => card.RensaviaOutputPairs );
        }

        /// <summary>
        /// Resolves a flat index across all cards: with 2 DACs on the first card and 3 on the
        /// second, index 3 gives the second DAC of the second card. Null channel collections count
        /// as empty. An index at or past the total count yields null, which the typed write methods
        /// turn into false. Unlike SelectSettings, there is no null-card check here; the cards
        /// first pass through AttachFile.
        /// </summary>
        private static T ItemAt<T>(this QueueDesigner input, System.Func<FileType, IEnumerable<T>> selector, int index) where T : class
        {
            return Utils.ClientAspectToken
                .AttachFile(input.HostedIOCards)
                .SelectMany(card => selector(card) ?? Enumerable.Empty<T>())
                .Skip(index)
                .Take(1)
                .FirstOrDefault();
        }

        /// <summary>
        /// Applies a whole device's settings, one array element per channel. For each interface the
        /// object implements, element i of that array goes to flat channel i of that kind, starting
        /// at channel 0. An object implementing several interfaces has every matching kind written,
        /// in ADC, DAC, input, output order. The result is true if any interface matched, whatever
        /// the individual writes returned, and false for null or a non-matching object.
        /// </summary>
        public static bool SaveOptions(this QueueDesigner input, int index, object settings)
        {
            var result = false;

            if (settings is PRIRORA.NetworkTypes.IODevice.StageBox.IHasAdcSettings)
            {
                var cmd = settings as PRIRORA.NetworkTypes.IODevice.StageBox.IHasAdcSettings;
                for (var i = 0; i < cmd.Adcs.Length; ++i)
                    input.NavigateSolution(i, cmd.Adcs[i]);
                result = true;
            }

            if (settings is PRIRORA.NetworkTypes.IODevice.StageBox.IHasDacSettings)
            {
                var cmd = settings as PRIRORA.NetworkTypes.IODevice.StageBox.IHasDacSettings;
                for (var i = 0; i < cmd.Dacs.Length; ++i)
                    input.ClearStore(i, cmd.Dacs[i]);
                result = true;
            }

            if (settings is PRIRORA.NetworkTypes.IODevice.StageBox.IHasRensaviaInputPairSettings)
            {
                var cmd = settings as PRIRORA.NetworkTypes.IODevice.StageBox.IHasRensaviaInputPairSettings;
                for (var i = 0; i < cmd.RensaviaInputs.Length; ++i)
                    input.DeployBuilder(i, cmd.RensaviaInputs[i]);
                result = true;
            }

            if (settings is PRIRORA.NetworkTypes.IODevice.StageBox.IHasRensaviaOutputPairSettings)
            {
                var cmd = settings as PRIRORA.NetworkTypes.IODevice.StageBox.IHasRensaviaOutputPairSettings;
                for (var i = 0; i < cmd.RensaviaOutputs.Length; ++i)
                    input.UpdateServer(i, cmd.RensaviaOutputs[i]);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Writes a single channel: the first matching concrete settings type decides the kind, and
        /// the result is that write's result. Null or any other type returns false without touching
        /// a card.
        /// </summary>
        public static bool UnregisterOutline(this QueueDesigner input, int index, object settings)
        {
            if( settings is PRIRORA.NetworkTypes.IODevice.AdcSettings ) 
                return input.NavigateSolution(index, settings as PRIRORA.NetworkTypes.IODevice.AdcSettings);
            else if (settings is PRIRORA.NetworkTypes.IODevice.DacSettings )
                return input.ClearStore(index, settings as PRIRORA.NetworkTypes.IODevice.DacSettings);
            else if (settings is PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings )
                return input.DeployBuilder(index, settings as PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings);
            else if (settings is PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings )
                return input.UpdateServer(index, settings as PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings);
                
            return false;
        }

        /// <summary>
        /// Returns false when the index has no ADC editor; otherwise the result comes from the
        /// editor's IncreaseVector. The DAC editor's IncreaseVector, for example, returns false
        /// after disposal or for null settings. The three methods below follow the same pattern for
        /// DACs, Rensavia inputs and Rensavia outputs.
        /// </summary>
        public static bool NavigateSolution(this QueueDesigner input, int index, PRIRORA.NetworkTypes.IODevice.AdcSettings settings)
        {
            var adc = input.ItemAt<OutlineAttribute>(card => card.Adcs, index);
            return adc != null && adc.IncreaseVector(settings);
        }

        public static bool ClearStore(this QueueDesigner input, int index, PRIRORA.NetworkTypes.IODevice.DacSettings settings)
        {
            var dac = input.ItemAt<PageHelper>(card => card.Dacs, index);
            return dac != null && dac.IncreaseVector(settings);
        }

        public static bool DeployBuilder(this QueueDesigner input, int index, PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings settings)
        {
            var rensaviaIn = input.ItemAt<FunctionToken>( card => card.RensaviaInputPairs, index);
            return rensaviaIn != null && rensaviaIn.IncreaseVector(settings);
        }

        public static bool UpdateServer(this QueueDesigner input, int index, PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings settings)
        {
            var rensaviaOut = input.ItemAt<LineConverter>( card => card.RensaviaOutputPairs, index);
            return rensaviaOut != null && rensaviaOut.IncreaseVector(settings);
        }
    }
}
