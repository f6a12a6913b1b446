/*
 * Extension methods on PartitionAttributeServerLayout that walk its HostedIOCards to list channels
 * of one kind (ADC, DAC, Rensavia input pairs, Rensavia output pairs, or the two
 * MenuContextServerLayout lists), to collect the settings each channel carries, or to hand a
 * settings object to one channel chosen by a flat index. Reading goes through SelectMany over the
 * cards. Writing goes through GetChannelAt, which numbers the channels of one kind across all
 * cards and then calls that channel's BuildContext. ChangeGroup and QuoteAddin sit on top and pick
 * the channel kind from the runtime type of the object passed in. No state is kept, and every call
 * enumerates the host's cards again.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard
{
    public static class DockingPaneQueueServerLayout
    {	
        #region Вспомогательные функции для получения расширений типов
        /// <summary>
        /// The result is lazy and has no null guard, so every card and its list must be non-null
        /// when the caller enumerates it; the same holds for the next five readers.
        /// </summary>
        public static IEnumerable<MethodScopeServerLayout<AdcSettings>> CleanAddin(this PartitionAttributeServerLayout host)
        {
            return host.HostedIOCards.SelectMany(GetAdcChannels);
        }
        public static IEnumerable<MethodScopeServerLayout<DacSettings>> AttachNode(this PartitionAttributeServerLayout host)
        {
            return host.HostedIOCards.SelectMany(GetDacChannels);
        }
        public static IEnumerable<MethodScopeServerLayout<RensaviaInputPairSettings>> InsertSymbol(this PartitionAttributeServerLayout host)
        {
            return host.HostedIOCards.SelectMany(GetRensaviaInputChannels);
        }
        public static IEnumerable<MethodScopeServerLayout<RensaviaOutputPairSettings>> CheckMenuItem(this PartitionAttributeServerLayout host)
        {
            return host.HostedIOCards.SelectMany(GetRensaviaOutputChannels);
        }
        public static IEnumerable<MenuContextServerLayout> NavigateDialog(this PartitionAttributeServerLayout host)
        {
            return host.HostedIOCards.SelectMany(GetListToolbox);
        }
        public static IEnumerable<MenuContextServerLayout> CopyEmulator(this PartitionAttributeServerLayout host)
        {
            return host.HostedIOCards.SelectMany(GetReduceAssistant);
        }
        public static IEnumerable<MenuContextServerLayout> UpdateDisk(this PartitionAttributeServerLayout host)
        {
            // Both MenuContext sequences go to EnablePane, NavigateDialog's first and
            // CopyEmulator's second; what comes back is whatever EnablePane builds from them.
            return DeploymentTableServerLayout.EnablePane(new[] { host.NavigateDialog(), host.CopyEmulator() });
        }
        #endregion

        #region Логика работы с каналами
        /// <summary>
        /// TakeWhile ends the walk at the first null card, so later cards are skipped; a card whose
        /// list is null adds nothing. Each remaining channel yields its OrderToolbar. Example:
        /// cards [A with 2 ADCs, null, B with 3] yield only A's 2 settings.
        /// </summary>
        private static IEnumerable<T> GetAllSettings<T>(this PartitionAttributeServerLayout host,
            Func<TextFileTokenServerLayout, IEnumerable<MethodScopeServerLayout<T>>> getChannels)
        {
            return host.HostedIOCards.TakeWhile(IsCardPresent<T>).Select(card => getChannels(card) ?? Enumerable.Empty<MethodScopeServerLayout<T>>()).TakeWhile(IsChannelListPresent<T>).SelectMany(SelectSettings<T>);
        }
        #region Берём все каналы
        /// <summary>
        /// This and the next three readers differ only in the typed getter passed to
        /// GetAllSettings, so all four share its stop-at-first-null-card rule.
        /// </summary>
        public static IEnumerable<AdcSettings> EditDrive(this PartitionAttributeServerLayout host)
        {
            var b = host;
            return GetAllSettings(b, GetTypedAdcChannels);
        }
        public static IEnumerable<DacSettings> AttachContext(this PartitionAttributeServerLayout host)
        {
            var b = host;
            return GetAllSettings(b, GetTypedDacChannels);
        }
        public static IEnumerable<RensaviaInputPairSettings> CloseFunction(this PartitionAttributeServerLayout host)
        {
            var b = host;
            return GetAllSettings(b, GetTypedRensaviaInputChannels);
        }
        public static IEnumerable<RensaviaOutputPairSettings> ExitPlugin(this PartitionAttributeServerLayout host)
        {
            var b = host;
            return GetAllSettings(b, GetTypedRensaviaOutputChannels);
        }
        #endregion
        #region Получение каналов по индексу
        /// <summary>
        /// Index counts channels of one kind across the cards in the order LoadPage returns them.
        /// Example: cards with 2 and 3 ADCs and index 3 give the second ADC of the second card. A
        /// negative index or one past the total gives null.
        /// </summary>
        private static T GetChannelAt<T>(this PartitionAttributeServerLayout host,
            Func<TextFileTokenServerLayout, IEnumerable<T>> getChannels,
            int index) where T : class
        {
            if (index < 0)
                return null;
            return ToolboxOptionsServerLayout.LoadPage(host.HostedIOCards).SelectMany(card => getChannels(card) ?? Enumerable.Empty<T>()).Skip(index).Take(1).FirstOrDefault();
        }
        #region ADC
        /// <summary>
        /// A source may implement several of the interfaces, and each matching block runs in turn:
        /// ADC, DAC, Rensavia input, Rensavia output. Element i of each array goes to flat channel
        /// i, and each array must be non-null.
        /// </summary>
        public static bool ChangeGroup(this PartitionAttributeServerLayout host, int index, object source)
        {
            bool applied = false;
            PRIRORA.NetworkTypes.IODevice.StageBox.IHasAdcSettings adcSource = source as IHasAdcSettings;
            if (adcSource != null)
            {
                for (int adcIndex = 0; adcIndex < adcSource.Adcs.Length; adcIndex++)
                    ProcessTextFile(host, adcIndex, adcSource.Adcs[adcIndex]);
                // applied only records that the source implemented this interface, not that any
                // channel took the settings.
                applied = true;
            }
            IHasDacSettings dacSource = source as IHasDacSettings;
            if (dacSource != null)
            {
                for (int dacIndex = 0; dacIndex < dacSource.Dacs.Length; dacIndex++)
                    DeployAspect(host, dacIndex, dacSource.Dacs[dacIndex]);
                applied = true;
            }
            IHasRensaviaInputPairSettings rensaviaInputSource = source as IHasRensaviaInputPairSettings;
            if (rensaviaInputSource != null)
            {
                for (int rensaviaInputIndex = 0; rensaviaInputIndex < rensaviaInputSource.RensaviaInputs.Length; rensaviaInputIndex++)
                    DisposeWindow(host, rensaviaInputIndex, rensaviaInputSource.RensaviaInputs[rensaviaInputIndex]);
                applied = true;
            }
            IHasRensaviaOutputPairSettings rensaviaOutputSource = source as IHasRensaviaOutputPairSettings;
            if (rensaviaOutputSource != null)
            {
                for (int rensaviaOutputIndex = 0; rensaviaOutputIndex < rensaviaOutputSource.RensaviaOutputs.Length; rensaviaOutputIndex++)
                    RemoveResource(host, rensaviaOutputIndex, rensaviaOutputSource.RensaviaOutputs[rensaviaOutputIndex]);
                applied = true;
            }
            return applied;
        }
        #endregion
        #region ADC
        /// <summary>
        /// The runtime type selects the channel kind and the first match wins; null or any other
        /// type returns false.
        /// </summary>
        public static bool QuoteAddin(this PartitionAttributeServerLayout host, int index, object settings)
        {
            if (settings is AdcSettings)
                return host.ProcessTextFile(index, (settings as AdcSettings));
            if (settings is DacSettings)
                return host.DeployAspect(index, (settings as DacSettings));
            if (settings is RensaviaInputPairSettings)
                return host.DisposeWindow(index, (settings as RensaviaInputPairSettings));
            if (settings is RensaviaOutputPairSettings)
                return host.RemoveResource(index, (settings as RensaviaOutputPairSettings));
            return false;
        }

        public static bool ProcessTextFile(this PartitionAttributeServerLayout host, int index, AdcSettings settings)
        {
            var c = host;
            var b = c.GetChannelAt<DatabaseAttributeServerLayout>(SelectAdcChannels, index);
            // False when no channel sits at index, otherwise whatever BuildContext returns; the
            // DAC and Rensavia writers below follow the same rule for their own channel lists.
            return b != null ? b.BuildContext(settings) : false;
        }
        #endregion
        #region DAC
        public static bool DeployAspect(this PartitionAttributeServerLayout host, int index, DacSettings settings)
        {
            var c = host;
            var b = c.GetChannelAt<GroupInvokerServerLayout>(SelectDacChannels, index);
            return b != null ? b.BuildContext(settings) : false;
        }
        #endregion
        #region RensaviaInput
        public static bool DisposeWindow(this PartitionAttributeServerLayout host, int index, RensaviaInputPairSettings settings)
        {
            var c = host;
            var b = c.GetChannelAt<ServerInfoServerLayout>(SelectRensaviaInputChannels, index);
            return b != null ? b.BuildContext(settings) : false;
        }
        #endregion
        #region RensaviaOutput
        public static bool RemoveResource(this PartitionAttributeServerLayout host, int index, RensaviaOutputPairSettings settings)
        {
            var c = host;
            var b = c.GetChannelAt<StubLayoutServerLayout>(SelectRensaviaOutputChannels, index);
            return b != null ? b.BuildContext(settings) : false;
        }
        #endregion
        #endregion
        #endregion
        #region Вспомогательные проверки + лямбды
        /// <summary>
        /// These readers and the Select* ones further down return the same card lists. Because
        /// CleanAddin returns them as MethodScopeServerLayout&lt;AdcSettings&gt;, the list elements
        /// convert to that type as well.
        /// </summary>
        private static IEnumerable<DatabaseAttributeServerLayout> GetAdcChannels(TextFileTokenServerLayout card)
        {
            return card.Adcs;
        }

        private static IEnumerable<GroupInvokerServerLayout> GetDacChannels(TextFileTokenServerLayout card)
        {
            return card.Dacs;
        }

        private static IEnumerable<ServerInfoServerLayout> GetRensaviaInputChannels(TextFileTokenServerLayout card)
        {
            return card.RensaviaInputPairs;
        }

        private static IEnumerable<StubLayoutServerLayout> GetRensaviaOutputChannels(TextFileTokenServerLayout card)
        {
            return card.RensaviaOutputPairs;
        }

        private static IEnumerable<MenuContextServerLayout> GetListToolbox(TextFileTokenServerLayout card)
        {
            return card.ListToolbox;
        }

        private static IEnumerable<MenuContextServerLayout> GetReduceAssistant(TextFileTokenServerLayout card)
        {
            return card.ReduceAssistant;
        }

        /// <summary>
        /// Serves as the TakeWhile predicate in GetAllSettings, so the first card for which this is
        /// false ends the walk.
        /// </summary>
        private static bool IsCardPresent<T>(TextFileTokenServerLayout card)
        {
            return card != null;
        }

        private static bool IsChannelListPresent<T>(IEnumerable<MethodScopeServerLayout<T>> channels)
        {
            return channels != null;
        }

        private static IEnumerable<T> SelectSettings<T>(IEnumerable<MethodScopeServerLayout<T>> channels)
        {
            return channels.Select(GetSettings<T>);
        }

        /// <summary>
        /// OrderToolbar is the value GetAllSettings reports as a channel's settings.
        /// </summary>
        private static T GetSettings<T>(MethodScopeServerLayout<T> channel)
        {
            return channel.OrderToolbar;
        }

        /// <summary>
        /// These four typed getters feed GetAllSettings, which needs the
        /// MethodScopeServerLayout&lt;T&gt; view of each list.
        /// </summary>
        private static IEnumerable<MethodScopeServerLayout<AdcSettings>> GetTypedAdcChannels(TextFileTokenServerLayout card)
        {
            return card.Adcs;
        }

        private static IEnumerable<MethodScopeServerLayout<DacSettings>> GetTypedDacChannels(TextFileTokenServerLayout card)
        {
            return card.Dacs;
        }

        private static IEnumerable<MethodScopeServerLayout<RensaviaInputPairSettings>> GetTypedRensaviaInputChannels(TextFileTokenServerLayout card)
        {
            return card.RensaviaInputPairs;
        }

        private static IEnumerable<MethodScopeServerLayout<RensaviaOutputPairSettings>> GetTypedRensaviaOutputChannels(TextFileTokenServerLayout card)
        {
            return card.RensaviaOutputPairs;
        }

        /// <summary>
        /// These four feed GetChannelAt, which needs the concrete channel type so that the matching
        /// BuildContext overload can be called.
        /// </summary>
        private static IEnumerable<DatabaseAttributeServerLayout> SelectAdcChannels(TextFileTokenServerLayout card)
        {
            return card.Adcs;
        }

        private static IEnumerable<GroupInvokerServerLayout> SelectDacChannels(TextFileTokenServerLayout card)
        {
            return card.Dacs;
        }

        private static IEnumerable<ServerInfoServerLayout> SelectRensaviaInputChannels(TextFileTokenServerLayout card)
        {
            return card.RensaviaInputPairs;
        }

        private static IEnumerable<StubLayoutServerLayout> SelectRensaviaOutputChannels(TextFileTokenServerLayout card)
        {
            return card.RensaviaOutputPairs;
        }
        #endregion
    }
}
