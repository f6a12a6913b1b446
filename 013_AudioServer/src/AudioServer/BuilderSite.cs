/*
 * Builds one link object per surface and keys each by a short surface id, covering every Local
 * console index and every Dante cable-system index. It registers a LINK command level on the
 * shared interpreter. Its subcommands act on one current link, which ORIGIN chooses and which
 * starts as the lowest Local console index. Each handler fetches the current link first and prints
 * a fixed message instead of acting when none is selected.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.UtilsLib;

#endregion

namespace AudioServer
{
    internal class BuilderSite : Singleton<BuilderSite>
    {
        #region Constructors & Destructors

        public BuilderSite()
        {
            // The upper index for each mode comes from Max() of the matching regularity, and
            // indices run from 1 up to that value inclusive.
            var surfaceCounts = new Dictionary<ConnectivityMode, int>
            {
                {ConnectivityMode.Local, AssignerRegularity.Console.Max()},
                {ConnectivityMode.Dante, AssignerRegularity.CableSystem.Max()}
            };

            // For example, maxima of 2 and 3 give keys for Local 1 and 2, then Dante 1 to 3, five
            // links in all. Two pairs that map to the same short key would make Dictionary.Add
            // throw.
            foreach (var surfaceKey in new[] {ConnectivityMode.Local, ConnectivityMode.Dante}
                .SelectMany(mode => Enumerable.Range(1, surfaceCounts[mode]).Select(index => ToSurfaceKey(mode, index))))
            {
                links.Add(surfaceKey, new NetworkOptions(surfaceKey));
            }

            // This call must come after the loop, because RegisterCommands picks a default link
            // from this dictionary and an empty one would leave no current link.
            RegisterCommands();
        }

        #endregion

        #region Public Properties

        public NetworkOptions[] DisconnectConfig => links.Values.ToArray();

        #endregion

        #region Private Methods

        /// <summary>
        /// Packs the mode and index into a SurfaceId and narrows it to short through its explicit
        /// conversion. The short widens to int to serve as the dictionary key, and SelectOrigin
        /// decodes it again through the SurfaceId(short) constructor.
        /// </summary>
        private static int ToSurfaceKey(ConnectivityMode connectivityMode, int originIndex)
        {
            return (short) new SurfaceId(connectivityMode, originIndex);
        }

        private void RegisterCommands()
        {
            var link = new CmdLevel("LINK", "Quick Link commands");
            Singleton<Interp>.Instance.AddCmd(link);

            link.AddCmd(new Cmd("SHOW", "Show current members of current link", ShowLink));

            link.AddCmd(new Cmd("ORIgin",
                "Sets/shows which link is to be used by subsequent commands (defaults to 1st local surface's link)",
                SelectOrigin,
                new OptionalArgument("linkOriginMode", "The ConnectivityMode of the Link to be used (eg " + ConnectivityMode.Local + " or " +
                                       ConnectivityMode.Dante + ")."),
                new OptionalArgument("linkOriginIndex", "The index of the Link to be used (ie the surface number).")));

            link.AddCmd(new Cmd("ADD", "Add the specified Path to the current link", AddPath,
                new MandatoryArgument("regularity", "The regularity of the Path to add to the link"),
                new MandatoryArgument("regular", "The regular of the Path to add to the link")));

            link.AddCmd(new Cmd("REMove", "Remove the specified Path from the current link", RemovePath,
                new MandatoryArgument("regular", "The regular of the Path to remove from the link")));

            link.AddCmd(new Cmd("REMoveAll", "Remove all Paths from the current link", RemoveAllPaths));

            link.AddCmd(new Cmd("SUSpend", "Suspend or unsuspend the linking behaviour of the current link", SuspendLink,
                new MandatoryArgument("suspended", "True if linking behaviour should be suspended, false if it shouldn't")));

            // Selects the lowest Local console index as the starting link, so commands work before
            // any ORIGIN call.
            SelectLink(ConnectivityMode.Local, AssignerRegularity.Console.Min());
        }

        private NetworkOptions GetCurrentLink()
        {
            return currentLink;
        }

        /// <summary>
        /// On a miss it clears currentLink instead of keeping the old one, so later commands report
        /// a missing link rather than act on the previous surface.
        /// </summary>
        private void SelectLink(ConnectivityMode mode, int index)
        {
            var surface = ToSurfaceKey(mode, index);
            NetworkOptions link;
            if (links.TryGetValue(surface, out link))
            {
                currentLink = link;
            }
            else
            {
                Console.WriteLine("Failed to find Link for {0} {1}.", mode, index);
                currentLink = null;
            }
        }


        private void SelectOrigin(UserArgumentValues arguments)
        {
            // With no arguments, ORIGIN only reports the current selection. When any argument is
            // supplied, it reads both mode and index and reselects.
            if (arguments.SuppliedCount == 0)
            {
                var link = GetCurrentLink();
                if (link == null)
                {
                    Console.WriteLine("No Link configured for diagnostic commands.  Use ORIGIN command.");
                    return;
                }

                // IncreasePlugin is treated as a nullable origin id. A value is narrowed to short
                // and decoded back into mode and index, the reverse of ToSurfaceKey, while null is
                // reported as input from any origin.
                var inputOriginId = link.IncreasePlugin;
                if (inputOriginId != null)
                {
                    var surface = new SurfaceId((short) inputOriginId);
                    Console.WriteLine("Link configured for diagnostic commands acts on input origin {0} {1} (inputOriginId {2}).", surface.ConnectivityMode,
                        surface.ConnectionIndex, inputOriginId);
                }
                else
                {
                    Console.WriteLine("Link configured for diagnostic commands acts on input from any origin.");
                }

                return;
            }

            arguments.GetEnumValueForArgument("linkOriginMode", out ConnectivityMode mode);
            arguments.GetInt32ValueForArgument("linkOriginIndex", out var index);

            Console.WriteLine("Setting Link diagnostic commands to act on link for {0} {1}.", mode, index);
            SelectLink(mode, index);
        }

        private void ShowLink()
        {
            var link = GetCurrentLink();
            if (link != null)
            {
                Console.WriteLine("Showing Link acting on input with origin {0}.", link.IncreasePlugin);
                // Splices in an empty string or "not ", giving "Link Suspended." or "Link not
                // Suspended."
                Console.WriteLine("Link {0}Suspended.", link.LinkSuspended ? string.Empty : "not ");
                var paths = link.AllocateImage();

                if (paths.Count > 0)
                {
                    Console.WriteLine("Paths Linked: {0}", link.ClearView);
                    Console.WriteLine("{0}", paths.Select(path => path.Regular).AsString(false, false));
                }
                else
                {
                    Console.WriteLine("No Paths linked.");
                }
            }
            else
            {
                Console.WriteLine(NoLinkMessage);
            }
        }

        private void AddPath(UserArgumentValues arguments)
        {
            var link = GetCurrentLink();
            if (link != null)
            {
                arguments.GetEnumValueForArgument("regularity", out AssignerRegularity regularity);
                arguments.GetInt32ValueForArgument("regular", out var regular);

                var paths = link.AllocateImage();
                // A regularity mismatch is refused only when the link already holds paths, so an
                // empty link accepts any regularity. For example, a link holding paths of one
                // regularity refuses ADD of another until REMOVEALL empties it.
                if (regularity != link.ClearView && paths.Count > 0)
                {
                    Console.WriteLine("Cannot add Paths of regularity {0} to non-empty link of regularity {1}.", regularity, link.ClearView);
                    return;
                }

                // Passes a one-element set with the currentKeywords token. RemovePath and
                // RemoveAllPaths call the same ClearStore with other tokens.
                link.ClearStore(regularity, new HashSet<int> {regular}, NetworkOptions.MemoryToken.currentKeywords);
            }
            else
            {
                Console.WriteLine(NoLinkMessage);
            }
        }

        private void RemovePath(UserArgumentValues arguments)
        {
            var link = GetCurrentLink();
            if (link != null)
            {
                arguments.GetInt32ValueForArgument("regular", out var regular);

                // There is no regularity argument here, so the link's own ClearView is passed and
                // only the regular picks the path.
                link.ClearStore(link.ClearView, new HashSet<int> {regular}, NetworkOptions.MemoryToken.firstUserData);
            }
            else
            {
                Console.WriteLine(NoLinkMessage);
            }
        }

        private void RemoveAllPaths()
        {
            var link = GetCurrentLink();
            if (link != null)
            {
                // Passes zero and a null set with the queryHeader token, instead of the link's
                // regularity and a set of regulars.
                link.ClearStore(0, null, NetworkOptions.MemoryToken.queryHeader);
            }
            else
            {
                Console.WriteLine(NoLinkMessage);
            }
        }

        private void SuspendLink(UserArgumentValues arguments)
        {
            var link = GetCurrentLink();
            if (link != null)
            {
                arguments.GetBoolValueForArgument("suspended", out var suspended);
                // The parsed flag goes straight to CloneView without comparing it to the current
                // state.
                link.CloneView(suspended);
            }
            else
            {
                Console.WriteLine(NoLinkMessage);
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Keyed by the int form of the short surface id. It is filled once in the constructor and
        /// not changed afterwards by this class.
        /// </summary>
        private readonly Dictionary<int, NetworkOptions> links = new Dictionary<int, NetworkOptions>();

        /// <summary>
        /// Null when no link has been selected or the last ORIGIN lookup failed. Every command
        /// handler checks it through GetCurrentLink.
        /// </summary>
        private NetworkOptions currentLink;
        private static readonly string NoLinkMessage = "No valid link object specified. Use ORIGIN command to set link to be used.";

        #endregion
    }
}
