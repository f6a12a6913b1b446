/*
 * Builds per-regularity fader menus for the front-panel soft keys. The static constructor fixes
 * from console options which regularities get menus: channels, stems, auxes and masters, their dry
 * variants when dry paths exist, optional entries for matrices, talkback, solo channels, track
 * busses and mix-minus, and then PerConsole. SetupSoftKeyMenu builds one branch per regularity
 * into dataEnabled, and FrontPanelSoftKeyMenu later returns the non-empty ones in that same order,
 * so the setup call must come first. SetupMenu registers the same regularities with
 * PathLabelsMonitor so fader keys can show path labels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using Options;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using ViewModel;
using PRIRORA.ViewModel.MenuLists;

namespace PRIRORA.ViewModel
{
    internal sealed class PathFaderMenuList : FileAttributePartitionOptions
    {
        /// <summary>
        /// Passed to FragmentNodeItems as the chunk size when a built branch is stored.
        /// </summary>
        public const int valuesPosition = 12;
        private Dictionary<AssignerRegularity, MenuListNode> dataEnabled = new Dictionary<AssignerRegularity, MenuListNode>();
        private static readonly AssignerRegularity[] activeCaption;

        static PathFaderMenuList()
        {
            List<AssignerRegularity> list;
            if (!Options.Options.HasDryPaths)
            {
                List<AssignerRegularity> obj = new List<AssignerRegularity>();
                obj.Add(AssignerRegularity.PerChan);
                obj.Add(AssignerRegularity.PerStem);
                obj.Add(AssignerRegularity.PerAux);
                obj.Add(AssignerRegularity.PerMaster);
                list = obj;
            }
            else
            {
                List<AssignerRegularity> obj2 = new List<AssignerRegularity>();
                obj2.Add(AssignerRegularity.PerChan);
                obj2.Add(AssignerRegularity.PerDryChan);
                obj2.Add(AssignerRegularity.PerStem);
                obj2.Add(AssignerRegularity.PerDryStem);
                obj2.Add(AssignerRegularity.PerAux);
                obj2.Add(AssignerRegularity.PerDryAux);
                obj2.Add(AssignerRegularity.PerMaster);
                obj2.Add(AssignerRegularity.PerDryMaster);
                list = obj2;
            }

            List<AssignerRegularity> list2 = list;
            if (Options.Options.HasMatrices)
            {
                list2.Add(AssignerRegularity.PerMatrixChan);
            }

            if (Options.Options.HasTalkbackPaths)
            {
                list2.Add(AssignerRegularity.PerTalkbackChan);
            }

            if (Options.Options.HasSoloBussesAndChans)
            {
                list2.Add(AssignerRegularity.PerSoloChan);
            }

            if (Options.Options.HasTrackBusPaths)
            {
                list2.Add(AssignerRegularity.PerConsole);
            }

            if (Options.Options.HasMixMinusPaths)
            {
                list2.Add(AssignerRegularity.PerMixMinus);
            }

            // PerConsole is always appended last, after all optional entries.
            list2.Add(AssignerRegularity.PerConsole);
            activeCaption = list2.ToArray();
        }

        public PathFaderMenuList()
        {
        }

        public void SetupMenu()
        {
            PathLabelsMonitor.MonitorRegularities(activeCaption);
        }

        private static string GeneratePath(AssignerRegularity activeSession, int parentLock, int optionsCache)
        {
            // Falls back to the display number in invariant culture, so display number 7 with no
            // label gives "7".
            return PathLabelsMonitor.GetPathLabel(activeSession, parentLock) ?? optionsCache.ToString((IFormatProvider)CultureInfo.InvariantCulture);
        }

        public List<MenuListNode> FrontPanelSoftKeyMenu()
        {
            List<MenuListNode> list = new List<MenuListNode>();
            AssignerRegularity[] array = activeCaption;
            foreach (AssignerRegularity key in array)
            {
                // Skips regularities that were never built or whose stored branch has no children.
                if (dataEnabled.TryGetValue(key, out var value) && value.ReadOnlyChildren.Count > 0)
                {
                    list.Add(value);
                }
            }
            return list;
        }

        public void SetupSoftKeyMenu()
        {
            AssignerRegularity[] array = activeCaption;
            foreach (AssignerRegularity activeSession in array)
            {
                DeployRegistry(activeSession);
            }
        }

        private void DeployRegistry(AssignerRegularity activeSession)
        {
            // Ignores regularities outside the static list, so only those can be stored in
            // dataEnabled.
            if (!activeCaption.Contains(activeSession))
            {
                return;
            }

            if (dataEnabled == null)
            {
                Dictionary<AssignerRegularity, MenuListNode> dictionary = new Dictionary<AssignerRegularity, MenuListNode>();
                dataEnabled = dictionary;
            }

            MenuListNode context = DisposeAssembly(activeSession.LongLabel());

            Dictionary<int, int> displayToRegularMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(activeSession);
            IReadOnlyList<int> displayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(activeSession);

            // If the map holds 10 entries but only 8 display numbers are visible, at most 8 keys
            // are considered. A visible number missing from the map throws KeyNotFoundException at
            // the lookup.
            int numUsed = Math.Min(displayToRegularMap.Count, displayNumbers.Count);
            // Only as many entries as both the visible display numbers list and the map hold.
            // Position j-1 gives the j-th visible display number.
            for (int j = 1; j <= numUsed; j++)
            {
                int displayNumber = displayNumbers[j - 1];
                int parentLock = displayToRegularMap[displayNumber];
                string text;
                string part;

                // Regularities without faders add no keys, so their branch stays empty and is not
                // stored.
                if (PathRegularityConfig.HasFader(activeSession))
                {
                    text = GeneratePath(activeSession, parentLock, displayNumber);
                    part = text;
                    // Each key drives FaderGain on the audio server for the mapped regular, with
                    // the label also used as short text.
                    var softKeyFunctionMenuItem = new SoftKeyFunctionMenuItem(text, "FaderGain", activeSession, parentLock, 0, AssignerFunctionLocation.AudioServer, true, part);
                    context.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem));
                }
            }

            // When no key was added, any branch stored earlier for this regularity is left in
            // place rather than removed.
            if (context.HasSubMenu)
            {
                dataEnabled[activeSession] = context.FragmentNodeItems(displayNumbers, valuesPosition);
            }
        }
    }
}
