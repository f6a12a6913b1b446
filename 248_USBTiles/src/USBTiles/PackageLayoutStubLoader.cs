/*
 * Draws a three-line cue navigator view. When Display receives CueNavigatorValueEventArgs, it
 * finds the selected cue and renders three lines into a bitmap layout: the nearest unskipped cue
 * before it, the cue itself and the nearest unskipped cue after it. It then passes that layout to
 * the base display in place of the raw value, and any other value goes to the base class
 * unchanged. QuoteToolbox picks each line's text and style by whether the cue is selected, current
 * or neither. ActionTokenStubLoader holds each line until ReduceReference stacks them in bands of
 * equal height.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class PackageLayoutStubLoader : WindowLoaderStubLoader
    {
        /// <summary>
        /// Per instance, so each display control draws with its own display.
        /// </summary>
        private readonly AddinTokenStubLoader cancel;

        public PackageLayoutStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, AddinTokenStubLoader userDataID)
            : base(urlList, cancelInitialized, parentVersion, childUrl, userDataID)
        {
            cancel = userDataID;
        }

        public override void Display(ValueEventArgs e)
        {
            // Only navigator values are turned into a layout here, and everything else keeps the
            // base behaviour.
            var CueNavigatorValue = e as CueNavigatorValueEventArgs;
            if (CueNavigatorValue == null)
            {
                base.Display(e);
            }
            else
            {
                base.Display(ReduceReference(CueNavigatorValue));
            }
        }

        /// <summary>
        /// Walk back the Cue list until we find a Cue which isn't skipped
        /// </summary>
        /// <param name="urlList">Contains active Cue list</param>
        /// <param name="cancelInitialized">Index to start searching backwards</param>
        /// <returns>Prior Cue or null</returns>
        private static CueValueEventArgs BatchBuildDomain(CueNavigatorValueEventArgs urlList, int cancelInitialized)
        {
            // The loop decrements before testing, so the starting cue itself is never returned.
            // Starting at 0 returns null at once. With SkipBypass set, the immediate predecessor
            // is returned whatever its Skip flag.
            while (cancelInitialized > 0)
            {
                cancelInitialized -= 1;
                if (!urlList.CueList[cancelInitialized].Skip || urlList.SkipBypass)
                {
                    return urlList.CueList[cancelInitialized];
                }
            }
            return null;
        }

        /// <summary>
        /// Walk forward the Cue list until we find a Cue which isn't skipped
        /// </summary>
        /// <param name="urlList">Contains active Cue list</param>
        /// <param name="cancelInitialized">Index to start searching forward</param>
        /// <returns>Next Cue or null</returns>
        private static CueValueEventArgs DisposeTreeNode(CueNavigatorValueEventArgs urlList, int cancelInitialized)
        {
            // Mirrors BatchBuildDomain by incrementing before the test. Starting at the last
            // index, Count - 1, yields null at once, and with SkipBypass set the next cue is
            // returned even if skipped.
            while (cancelInitialized < urlList.CueList.Count - 1)
            {
                cancelInitialized += 1;
                if (!urlList.CueList[cancelInitialized].Skip || urlList.SkipBypass)
                {
                    return urlList.CueList[cancelInitialized];
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a formatted Cue to the output list
        /// </summary>
        /// <param name="urlList">Lines of text to be displayed</param>
        /// <param name="cancelInitialized">Selected Cue</param>
        /// <param name="parentVersion">Current Cue</param>
        /// <param name="childUrl">Cue to format</param>
        /// <param name="userDataID">Current Cue has changes</param>
        private static void QuoteToolbox(List<ActionTokenStubLoader> urlList, int cancelInitialized, int parentVersion, CueValueEventArgs childUrl, bool userDataID)
        {
            // The branches are checked in order. A cue that is selected but not current is framed
            // by dashes. The current cue gets its own text style, including when it is also the
            // selected one. Anything else is plain number and name.
            if (childUrl.UniqueId == cancelInitialized && childUrl.UniqueId != parentVersion)
            {
                urlList.Add(new ActionTokenStubLoader("-" + childUrl.CueNumber + " " + childUrl.SceneName + "-", 1));
            }
            else if (childUrl.UniqueId == parentVersion)
            {
                // Cue 5 named Intro reads "5 Intro" without changes and "5♦Intro" with them.
                var skippedText = userDataID ? '♦' : ' ';
                urlList.Add(new ActionTokenStubLoader(string.Concat(childUrl.CueNumber, skippedText, childUrl.SceneName), PathContextStubLoader.TextFileStubLoader.childUrl, 0));
            }
            else
            {
                urlList.Add(new ActionTokenStubLoader(childUrl.CueNumber + " " + childUrl.SceneName));
            }
        }

        private AssistantAttributeStubLoader ReduceReference(CueNavigatorValueEventArgs urlList)
        {
            // The display's CloneDevice and ExtractQueue values size the layout. They also serve
            // below as each line's width and as the total height that is shared out.
            var layout = new FormAttributeStubLoader(cancel.CloneDevice, cancel.ExtractQueue);

            var outputList = new List<ActionTokenStubLoader>();
            var current = -1;
            // Linear search by UniqueId in which the first match wins. current stays -1 when the
            // selected id is absent or the list is empty.
            for (var index = 0; index < urlList.CueList.Count; index++)
            {
                if (urlList.SelectedCueId == urlList.CueList[index].UniqueId)
                {
                    current = index;
                    break;
                }
            }
            if (current >= 0)
            {
                CueValueEventArgs prior = BatchBuildDomain(urlList, current);
                if (prior != null)
                {
                    QuoteToolbox(outputList, urlList.SelectedCueId, urlList.CurrentCueId, prior, urlList.CurrentHasChanges);
                }
                else
                {
                    // A dashed placeholder keeps the view at three lines when no earlier unskipped
                    // cue exists. The same holds for the later cue below.
                    outputList.Add(new ActionTokenStubLoader("--------"));
                }

                QuoteToolbox(outputList, urlList.SelectedCueId, urlList.CurrentCueId, urlList.CueList[current], urlList.CurrentHasChanges);

                CueValueEventArgs next = DisposeTreeNode(urlList, current);
                if (next != null)
                {
                    QuoteToolbox(outputList, urlList.SelectedCueId, urlList.CurrentCueId, next, urlList.CurrentHasChanges);
                }
                else
                {
                    outputList.Add(new ActionTokenStubLoader("--------"));
                }
            }
            else
            {
                // With no matching selected cue the view is the single line "Error", which then
                // fills the whole height.
                outputList.Add(new ActionTokenStubLoader("Error"));
            }
            // outputList holds either one or three entries here, so the divisor is never zero.
            // Integer division splits the height evenly: a height of 64 over three lines gives
            // bands of 21, leaving 1 unused at the bottom.
            var displayHeight = cancel.ExtractQueue / outputList.Count;
            var yPos = 0;
            foreach (var layer in outputList)
            {
                // Each line starts at x 0, spans the full width and sits one band below the
                // previous line.
                layout.QuotePackage(layer.JoinAspect, layer.InsertPane, 0, yPos, cancel.CloneDevice, displayHeight, layer.UnregisterEditor);
                yPos += displayHeight;
            }
            return new AssistantAttributeStubLoader(layout);
        }

        /// <summary>
        /// Read-only line holding text, a style and an integer for QuotePackage. The text-only
        /// constructor sets the style to TextFileStubLoader.parentVersion and the integer to its
        /// optional argument, which defaults to 0.
        /// </summary>
        private class ActionTokenStubLoader
        {
            private readonly string urlList;
            private readonly PathContextStubLoader.TextFileStubLoader cancelInitialized;
            private readonly int parentVersion;

            public ActionTokenStubLoader(string urlList, int cancelInitialized = 0)
            {
                this.urlList = urlList;
                this.cancelInitialized = PathContextStubLoader.TextFileStubLoader.parentVersion;
                parentVersion = cancelInitialized;
            }

            public ActionTokenStubLoader(string urlList, PathContextStubLoader.TextFileStubLoader cancelInitialized, int parentVersion = 0)
            {
                this.urlList = urlList;
                this.cancelInitialized = cancelInitialized;
                this.parentVersion = parentVersion;
            }

            public string JoinAspect { get { return urlList; } }
            public PathContextStubLoader.TextFileStubLoader UnregisterEditor { get { return cancelInitialized; } }
            public int InsertPane { get { return parentVersion; } }

            public override string ToString()
            {
                return urlList;
            }
        }
    }
}
