/*
 * Draws a three-row cue list on a tile's bitmap when the display receives cue navigator data, and
 * hands any other value to the base control. Display finds the selected cue in the list, and
 * DisplayCueNames builds rows for the previous, selected and next cue. AddDisplayItem formats each
 * cue row according to whether it is selected, current or previewed. The rows then split the
 * bitmap height evenly and are drawn top to bottom, and Send pushes the finished bitmap.
 */
using System.Collections.Generic;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
    /// <summary>
    /// TileBitmapDisplayControl for Automation Cue Numbers. Regular assigner is current index, irregular is fixed cue number
    /// </summary>
    public class AutomationTileBitmapDisplayControl : TileBitmapDisplayControl
    {
        /// <summary>
        /// Each instance keeps the display passed to its own constructor, and the layout in
        /// DisplayCueNames reads its size from it.
        /// </summary>
        private TileBitmapDisplay _tileBitmapDisplay;

        /// <summary>
        /// TileBitmapDisplayControl for Automation Cue Numbers. Regular assigner is current index, irregular is fixed cue number
        /// </summary>
        public AutomationTileBitmapDisplayControl(string name, AssignerRegularity regularity, int regular,
            int index, TileBitmapDisplay tileBitmapDisplay) : base(name, regularity, regular, index, tileBitmapDisplay)
        {
            // DisplayCueNames reads the bitmap width and height from this reference, so it must be
            // set before any Display call.
            _tileBitmapDisplay = tileBitmapDisplay;
        }

        public override void Display(ValueEventArgs e)
        {
            // Only cue navigator data gets the cue list layout; any other value type falls through
            // to the base control's own drawing.
            var cueNavigatorValueEventArgs = e as CueNavigatorValueEventArgs;
            if (cueNavigatorValueEventArgs == null)
            {
                base.Display(e);
                return;
            }

            DisplayCueNames(cueNavigatorValueEventArgs);
            BitmapDisplay.Send();
        }

        /// <summary>
        /// Picks one of three row styles. A cue that is selected but not current is wrapped in
        /// dashes and keeps one end character, so the closing dash survives truncation. The current
        /// cue uses the bold font with a change marker and is inverted while preview mode is on.
        /// Any other cue is plain. In each style, the cue being previewed is also wrapped in square
        /// brackets.
        /// </summary>
        private static void AddDisplayItem(List<EmulatorEditorViewOptions> itemsToDisplay, int selectedItemId, int currentItemId, CueValueEventArgs itemToDisplay, bool currentCueHasChanges, bool previewModeActive, int previewCueId)
        {
            var cueShowsPreview = previewModeActive && itemToDisplay.UniqueId == previewCueId;
            // A cue that is both selected and current is left to the current-cue branch below,
            // which shows it with dashes and brackets only when it is also the preview cue.
            if (itemToDisplay.UniqueId == selectedItemId && itemToDisplay.UniqueId != currentItemId)
            {
                if (cueShowsPreview == false)
                {
                    itemsToDisplay.Add(new EmulatorEditorViewOptions("-" + itemToDisplay.CueNumber + " " + itemToDisplay.SceneName + "-", 1));
                }
                else
                {
                    itemsToDisplay.Add(new EmulatorEditorViewOptions("-[" + itemToDisplay.CueNumber + " " + itemToDisplay.SceneName + "]-", TileBitmapDisplayFonts.FontList.MediumBold, 1));
                }

                return;
            }

            if (itemToDisplay.UniqueId == currentItemId)
            {
                // The diamond takes the place of the space between cue number and scene name, so
                // unsaved changes show without widening the row.
                var changesIndicator = (currentCueHasChanges ? '♦' : ' ');
                if (cueShowsPreview == false)
                {
                    // The last argument inverts the current row whenever preview mode is on, even
                    // if a different cue is being previewed.
                    itemsToDisplay.Add(new EmulatorEditorViewOptions(itemToDisplay.CueNumber + changesIndicator + itemToDisplay.SceneName, TileBitmapDisplayFonts.FontList.MediumBold, 0, previewModeActive));
                }
                else
                {
                    if (itemToDisplay.UniqueId == selectedItemId)
                    {
                        itemsToDisplay.Add(new EmulatorEditorViewOptions("-[" + itemToDisplay.CueNumber + changesIndicator + itemToDisplay.SceneName + "]-", TileBitmapDisplayFonts.FontList.MediumBold, 0, previewModeActive));
                    }
                    else
                    {
                        itemsToDisplay.Add(new EmulatorEditorViewOptions("[" + itemToDisplay.CueNumber + changesIndicator + itemToDisplay.SceneName + "]", TileBitmapDisplayFonts.FontList.MediumBold, 0, previewModeActive));
                    }
                }
                return;
            }

            if (cueShowsPreview == false)
            {
                itemsToDisplay.Add(new EmulatorEditorViewOptions(itemToDisplay.CueNumber + " " + itemToDisplay.SceneName));
            }
            else
            {
                itemsToDisplay.Add(new EmulatorEditorViewOptions("[" + itemToDisplay.CueNumber + " " + itemToDisplay.SceneName + "]"));
            }
        }
        
        /// <summary>
        /// Produces either three rows (previous or placeholder, selected, next or placeholder) or a
        /// single "Error" row when the selected id is not in the list. An empty cue list also gives
        /// the single "Error" row.
        /// </summary>
        private void DisplayCueNames(CueNavigatorValueEventArgs cueList)
        {

            // The bitmap is cleared first because rows are drawn at computed offsets and would
            // otherwise overlap the previous frame.
            BitmapDisplay.Bitmap.ClearScreen();
            var itemsToDisplay = new List<EmulatorEditorViewOptions>();

            // Stays -1 unless a cue's UniqueId matches SelectedCueId. On duplicate ids, the first
            // match in the list wins.
            var count = -1;

            for (var i = 0; i < cueList.CueList.Count; i++)
            {
                if (cueList.SelectedCueId == cueList.CueList[i].UniqueId)
                {
                    count = i;
                    break;
                }
            }

            if (count >= 0)
            {
                var previousCue = CueNavigatorValueEventArgsHelper.GetPreviousCue(cueList, count);
                if (previousCue != null)
                {
                    AddDisplayItem(itemsToDisplay, cueList.SelectedCueId, cueList.CurrentCueId, previousCue,
                        cueList.CurrentHasChanges, cueList.PreviewModeActive, cueList.PreviewActiveCueId);
                }
                else
                {
                    // The dashed placeholder keeps three rows when the selected cue has no
                    // predecessor, so the selected cue stays in the middle row.
                    itemsToDisplay.Add(new EmulatorEditorViewOptions("--------"));
                }


                AddDisplayItem(itemsToDisplay, cueList.SelectedCueId, cueList.CurrentCueId, cueList.CueList[count],
                    cueList.CurrentHasChanges, cueList.PreviewModeActive, cueList.PreviewActiveCueId);

                var nextCue = CueNavigatorValueEventArgsHelper.GetNextCue(cueList, count);
                if (nextCue != null)
                {
                    AddDisplayItem(itemsToDisplay, cueList.SelectedCueId, cueList.CurrentCueId, nextCue,
                        cueList.CurrentHasChanges, cueList.PreviewModeActive, cueList.PreviewActiveCueId);
                }
                else
                {
                    itemsToDisplay.Add(new EmulatorEditorViewOptions("--------"));
                }
            }
            else
            {
                itemsToDisplay.Add(new EmulatorEditorViewOptions("Error"));
            }

            // The divisor is never zero because at least one row is always added. Integer division
            // leaves any remainder blank at the bottom: a height of 64 with three rows gives 21
            // pixels each, and rows start at 0, 21 and 42. The single "Error" row takes the full
            // height.
            var lineHeight = _tileBitmapDisplay.BitmapHeight / itemsToDisplay.Count;
            var currentYPos = 0;
            foreach (var itemToDisplay in itemsToDisplay)
            {
                BitmapDisplay.Bitmap.DrawStringWithFixedEndChars(itemToDisplay.DisplayName, itemToDisplay.EndCharsToKeep, 0, currentYPos, _tileBitmapDisplay.BitmapWidth, lineHeight, itemToDisplay.Font, false, itemToDisplay.InvertColour);
                currentYPos += lineHeight;
            }
        }
        
        /// <summary>
        /// Immutable description of one row: its text, font, how many trailing characters to keep
        /// when shortening, and whether to invert it. The constructor without a font argument
        /// always uses the Medium font.
        /// </summary>
        private class EmulatorEditorViewOptions
        {
            private readonly string _displayName;
            private readonly TileBitmapDisplayFonts.FontList _font;
            private readonly int _endCharsToKeep;
            private readonly bool _invertColour;

            /// <summary>
            /// Constructor with display name and default (false options)
            /// </summary>
            /// <param name="displayName"></param>
            /// <param name="endCharsToKeep"></param>
            /// <param name="invertColour"></param>
            public EmulatorEditorViewOptions(string displayName, int endCharsToKeep = 0, bool invertColour = false)
            {
                _displayName = displayName;
                _font = TileBitmapDisplayFonts.FontList.Medium;
                _endCharsToKeep = endCharsToKeep;
                _invertColour = invertColour;
            }

            /// <summary>
            /// Constructor with display name and default (false options)
            /// </summary>
            /// <param name="displayName"></param>
            /// <param name="font"></param>
            /// <param name="endCharsToKeep"></param>
            /// <param name="invertColour"></param>
            public EmulatorEditorViewOptions(string displayName, TileBitmapDisplayFonts.FontList font, int endCharsToKeep = 0, bool invertColour = false)
            {
                _displayName = displayName;
                _font = font;
                _endCharsToKeep = endCharsToKeep;
                _invertColour = invertColour;
            }

            public string DisplayName
            {
                get { return _displayName; }
            }

            public TileBitmapDisplayFonts.FontList Font
            {
                get { return _font; }
            }


            public int EndCharsToKeep
            {
                get { return _endCharsToKeep; }
            }            
            
            public bool InvertColour
            {
                get { return _invertColour; }
            }

            public override string ToString()
            {
                return DisplayName;
            }
            
        }

    }
}
