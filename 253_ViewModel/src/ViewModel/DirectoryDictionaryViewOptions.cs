/*
 * Keeps one fader menu per path regularity type. A static constructor reads the option flags once
 * per process to fix which types exist. SearchPath then rebuilds each type's menu through
 * UncheckGroup, which reads the visible display numbers and the display-to-regular map from
 * PathNumMapViewer and labels the items with PathLabelsMonitor text. FreeGroup returns the stored
 * menus that have children, and RebuildBookmark registers the same type list with
 * PathLabelsMonitor.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal sealed class DirectoryDictionaryViewOptions : XmlFileViewOptions
    {
        /// <summary>
        /// An ordered list of the handled types. It decides which types UncheckGroup accepts and
        /// the order of FreeGroup's result.
        /// </summary>
        private static readonly AssignerRegularity[] optionsCache;

        private Dictionary<AssignerRegularity, MenuListNode> optionsSet = new Dictionary<AssignerRegularity, MenuListNode>();

        public const int activeNames = 12;

        static DirectoryDictionaryViewOptions()
        {
            List<AssignerRegularity> i;
            if(!Options.Options.HasDryPaths)
            {
                i = new List<AssignerRegularity>
                {
                    AssignerRegularity.Input,
                    AssignerRegularity.Main,
                    AssignerRegularity.Group,
                    AssignerRegularity.ConfidenceMonitor
                };
            }
            else
            {
                // With dry paths, each wet type is followed by its dry partner, which gives eight
                // base types instead of four.
                i = new List<AssignerRegularity>
                {
                    AssignerRegularity.Input,
                    AssignerRegularity.DryInput,
                    AssignerRegularity.Main,
                    AssignerRegularity.DryMain,
                    AssignerRegularity.Group,
                    AssignerRegularity.DryGroup,
                    AssignerRegularity.ConfidenceMonitor,
                    AssignerRegularity.DryConfidenceMonitor
                };
            }

            List<AssignerRegularity> e = i;
            // Optional types are appended after the base ones. SoloBus and SoloBusCh both depend
            // on the same flag, so with every flag set and dry paths on the array holds 14
            // entries.
            if (Options.Options.HasMatrices)
            {
                e.Add(AssignerRegularity.Matrix);
            }
            if (Options.Options.HasTalkbackPaths)
            {
                e.Add(AssignerRegularity.Talkback);
            }
            if (Options.Options.HasSoloBussesAndChans)
            {
                e.Add(AssignerRegularity.SoloBus);
            }
            if (Options.Options.HasTrackBusPaths)
            {
                e.Add(AssignerRegularity.TrackBus);
            }
            if (Options.Options.HasMixMinusPaths)
            {
                e.Add(AssignerRegularity.MixMinus);
            }
            if (Options.Options.HasSoloBussesAndChans) { e.Add(AssignerRegularity.SoloBusCh); }
            optionsCache = e.ToArray();
        }

        public DirectoryDictionaryViewOptions() { }

        public void RebuildBookmark()
        {
            PathLabelsMonitor.MonitorRegularities(optionsCache);
        }

        private static string FindToolbox(AssignerRegularity nameToken, int reasonCount, int syncObjectLength)
        {
            // A missing label falls back to the display number. For example, regular 7 shown as
            // display 5 with no label gives "5".
            return PathLabelsMonitor.GetPathLabel(nameToken, reasonCount) ?? syncObjectLength.ToString(CultureInfo.InvariantCulture);
        }

        public List<MenuListNode> FreeGroup()
        {
            List<MenuListNode> e = new List<MenuListNode>();
            foreach (AssignerRegularity o in optionsCache)
            {
                // Types that were never built, or that were left without items, are skipped.
                if (optionsSet.TryGetValue(o, out MenuListNode s) && s.ReadOnlyChildren.Count > 0)
                {
                    e.Add(s);
                }
            }
            return e;
        }

        public void SearchPath()
        {
            foreach (AssignerRegularity n in optionsCache)
            {
                UncheckGroup(n);
            }
        }

        private void UncheckGroup(AssignerRegularity nameToken)
        {
            if (!optionsCache.Contains(nameToken))
            {
                return;
            }
            optionsSet = optionsSet ?? new Dictionary<AssignerRegularity, MenuListNode>();
            MenuListNode i = SaveClient(nameToken.LongLabel());

            Dictionary<int, int> n = PathNumMapViewer.TheViewer.GetDisplayToRegular(nameToken);
            IReadOnlyList<int> o = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(nameToken);
            // The loop counts the visible list's entries and reads it by position.
            int s = o.Count;
            for (int @as = 1; @as <= s; @as++)
            {
                int bv = o[@as - 1];
                // Every visible display number must be a key in the map. A missing one makes the
                // indexer throw KeyNotFoundException, which also ends SearchPath's loop over the
                // remaining types.
                int bw = n[bv];

                string bx = FindToolbox(nameToken, bw, bv);
                // The check depends only on the type, not on the path, so for a given type it
                // passes for every path or for none.
                if (PathRegularityConfig.HasFader(nameToken))
                {
                    // The item stores the regular number, not the display number, and it passes
                    // the label twice.
                    SoftKeyFunctionMenuItem by = new SoftKeyFunctionMenuItem(bx, "FaderGain", nameToken, bw, 0, AssignerFunctionLocation.Rehearse, true, bx);
                    i.AddChild(new FunctionMenuListNode(by));
                }
            }

            // A type with no faders has whatever menu it had before removed; only a non-empty
            // menu is stored.
            if (i.HasSubMenu)
            {
                // What gets stored is the node that FragmentNodeItems returns for the visible list
                // and activeNames, not i itself.
                optionsSet[nameToken] = i.FragmentNodeItems(o, activeNames);
            }
            else
            {
                optionsSet.Remove(nameToken);
            }
        }
    }
}
