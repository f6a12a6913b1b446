/*
 * Renders a menu tile with two status rows and three button labels. The first row shows the
 * front-panel label, or "Follow" in follow-detail mode, or the queried value while a query is
 * active. The second row shows a legend or "Detail" and is inverted while the fader flip is on.
 * Four helper assigners created in the constructor feed the flip, follow-detail, queried-value and
 * query-state fields, and each handler redraws through DrawDisplays. Legend and label calls from
 * the base class and interfaces update the cached message array before redrawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement;
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
    /// <summary>
    /// TileBitmapDisplayControl for Menu Tiles
    /// </summary>
    public class MenuTileBitmapDisplayControl : SharedValueLegendTileBitmapDisplayControl, IMenuTileBitmapDisplayControl, IDisplaysLegendOrValue
    {
        private readonly int _statusMessagePositionX = 0;
        private readonly int _statusMessagePositionY;
        private readonly int _statusMessagePositionY2;
        private readonly int _statusMessageWidth;
        private readonly int _statusMessageHeight;
        /// <summary>
        /// Index 0 holds the front-panel label for the first status row, and index 1 holds the
        /// fitted legend for the second row.
        /// </summary>
        private readonly string[] _displayMessages = new string[2];
        private bool _upFaderFlip;
        private bool _interlockFollowsValueDisplay;
        private string _cachedValueMessage;
        private bool _recentlyMoved;
        private readonly int _topLeftButtonLabelX = 0 + 1;
        private readonly int _topLeftButtonLabelY = 0 + 1;
        private readonly int _bottomLeftAndRightButtonLabelWidth;
        private readonly int _topLeftAndRightButtonLabelX;
        private readonly int _bottomLeftAndRightButtonLabelY;
        private readonly int _bottomLeftButtonLabelX = 0 + 1;

        private const TileBitmapDisplayFonts.FontList MessageFont = TileBitmapDisplayFonts.FontList.Medium;
        /// <summary>
        /// This value combines two font flags rather than naming a single font, and it is used only
        /// for the value string drawn by DrawValueString.
        /// </summary>
        private const TileBitmapDisplayFonts.FontList ValueFollowFont = TileBitmapDisplayFonts.FontList.Small | TileBitmapDisplayFonts.FontList.Medium;
        private const TileBitmapDisplayFonts.FontList ButtonLabelFont = TileBitmapDisplayFonts.FontList.Small;
        private readonly int _buttonLabelFixedHeight;

        /// <summary>
        /// TileBitmapDisplayControl for menu tiles (e.g. function tiles)
        /// </summary>
        /// <param name="tile"></param>
        /// <param name="name"></param>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        /// <param name="index"></param>
        /// <param name="tileBitmapDisplay"></param>
        public MenuTileBitmapDisplayControl(Tile tile, string name, AssignerRegularity regularity, int regular, int index,
            TileBitmapDisplay tileBitmapDisplay, bool showValueOnlyIfMoved = true)
            : base(name, regularity, regular, index, tileBitmapDisplay)
        {
            ObserveRecentlyMovedState = showValueOnlyIfMoved;

            _statusMessagePositionX = 0;
            // The first status row starts one quarter down the bitmap and the second starts at
            // half height. Both are a quarter high and span the full width.
            _statusMessagePositionY = tileBitmapDisplay.Bitmap.OneQuarterHeight;
            _statusMessagePositionY2 = _statusMessagePositionY + tileBitmapDisplay.Bitmap.OneQuarterHeight;
            _statusMessageWidth = tileBitmapDisplay.Bitmap.Width;
            _statusMessageHeight = tileBitmapDisplay.Bitmap.OneQuarterHeight;
            
            // Button labels are two pixels shorter than a quarter. If a quarter is 16, HalfWidth
            // is 64 and the height is 64, labels are 14 high, bottom labels start at y 50 and are
            // 62 wide, and the bottom-right label starts at x 65.
            _buttonLabelFixedHeight = tileBitmapDisplay.Bitmap.OneQuarterHeight - 2;

            _bottomLeftAndRightButtonLabelWidth = tileBitmapDisplay.Bitmap.HalfWidth - 1 - 1; // - border / margin 1
            
            _topLeftAndRightButtonLabelX = tileBitmapDisplay.Bitmap.HalfWidth + 1;
            _bottomLeftAndRightButtonLabelY = tileBitmapDisplay.Bitmap.Height - _buttonLabelFixedHeight;

            // Each helper assigner shares this control's regularity, regular and index, so it
            // follows the same assignment target.
            var upFaderFlipAssigner = new EventAssignerControl(name + ".FlipToFader", regularity, regular, index);
            upFaderFlipAssigner.DisplayChanged += UpFaderLedChanged;
            tile.AddControl(upFaderFlipAssigner);
            
            // These three assigners are wired to handlers and added to the tile, like the
            // FlipToFader assigner.
            var followDetailAssigner = new EventAssignerControl(name + ".ShowFollowDetail", regularity, regular, index);
            followDetailAssigner.DisplayChanged += FollowDetailLedChanged;
            tile.AddControl(followDetailAssigner);

            var valueAssigner = new EventAssignerControl(name + ".QueriedPathLabel", regularity, regular, index);
            valueAssigner.DisplayChanged += ValueChanged;
            tile.AddControl(valueAssigner);

            var singleQueryAssigner = new EventAssignerControl(name + ".QueryState", regularity, regular, index);
            singleQueryAssigner.DisplayChanged += SingleQueryLedChanged;
            tile.AddControl(singleQueryAssigner);
            
            // The control registers itself on the tile after its helper assigners.
            tile.AddControl(this);
        }

        // Single Query
        private void SingleQueryLedChanged(object sender, ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                return;
            }
            // Any LED state other than Off counts as an active query, which makes the first row
            // show the cached queried value instead of the label.
            _recentlyMoved = (ledValueEventArgs.LedStatus != LedStatus.Off);
            DrawDisplays(true, true);
        }

        private void ValueChanged(object sender, ValueEventArgs e)
        {
            var ledValueEventArgs = e as TextValueEventArgs;
            if (ledValueEventArgs == null)
            {
                return;
            }

            // The value is cached with a "Q " prefix and only appears while the query state is
            // active.
            _cachedValueMessage = $"Q {ledValueEventArgs.TxtValue}";
            DrawDisplays(true, true);
        }

        // ShowFollowDetail Led
        private void FollowDetailLedChanged(object sender, ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                return;
            }

            // Only LedStatus.On enables follow mode. It replaces both status rows with fixed words
            // and blanks the button labels drawn afterwards.
            _interlockFollowsValueDisplay = (ledValueEventArgs.LedStatus == LedStatus.On);
            DrawDisplays(true, true);
        }

        // FlipToFader Led
        private void UpFaderLedChanged(object sender, ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                return;
            }
            
            var faderFlipped = (ledValueEventArgs.LedStatus == LedStatus.On);
            // The screen is redrawn only when the flip state actually changes, unlike the other
            // handlers, which redraw on every event.
            if (faderFlipped != _upFaderFlip)
            {
                _upFaderFlip = faderFlipped;
                DrawDisplays(true, true);
            }
        }

        protected override void CheckAndDrawLegend(PrepareEventArgs args)
        {
            // The legend is always redrawn here, without comparing it to the previous arguments.
            DrawLegend(args);
        }

        public void DisplayFlippedLegend(PrepareEventArgs args)
        {
            // A clone of the arguments is cached whenever they differ from the last ones seen, but
            // drawing only happens while the fader is flipped.
            if (LastLegendPrepareEventArgs == null || (LastLegendPrepareEventArgs.Equals(args) == false))
            {
                LastLegendPrepareEventArgs = (PrepareEventArgs) args.Clone();
            }

            if (_upFaderFlip == true)
            {
                DrawLegend(args);
            }
        }

        protected override void DrawLegend(PrepareEventArgs args)
        {

            // Missing or empty legends clear the second row's text, so the next draw shows nothing
            // there.
            if (args.Legends == null || args.Legends.Length < 1)
            {
                _displayMessages[1] = null;
            }
            else
            {
                _displayMessages[1] = FindStringToFit(new List<string>(args.Legends), _statusMessagePositionX, _statusMessagePositionY2, _statusMessageWidth,
                    _statusMessageHeight, MessageFont, true);
            }
            // Only the second row is redrawn, because the first row's state is unchanged by a
            // legend update.
            DrawDisplays(false, true);
        }

        protected override void DrawValueString(string valueString)
        {
            var bitmap = BitmapDisplay.Bitmap;
            if (bitmap == null)
            {
                return;
            }

            // The first row always shows the stored label here, ignoring follow and query modes,
            // while the value string goes to the second row and is inverted when flipped.
            bitmap.DrawString(_displayMessages[0], _statusMessagePositionX, _statusMessagePositionY, _statusMessageWidth,
                _statusMessageHeight, MessageFont, true, StringAlignment.Center, StringAlignment.Center, true, false,
                false);
            bitmap.DrawString(valueString, _statusMessagePositionX, _statusMessagePositionY2, _statusMessageWidth, _statusMessageHeight, ValueFollowFont, false, StringAlignment.Center, StringAlignment.Center, true, _upFaderFlip, false);

            BitmapDisplay.Send();
        }

        /// <summary>
        /// A string list is narrowed by FindStringToFit to text that fits the first row. Plain text
        /// is used as given. Any other argument type clears the label.
        /// </summary>
        public void DisplayFPLabel(ValueEventArgs args)
        {
            var stringList = args as StringListValueEventArgs;
            if (stringList != null)
            {
                _displayMessages[0] = FindStringToFit(new List<string>(stringList.StringListValue), _statusMessagePositionX, _statusMessagePositionY, _statusMessageWidth,
                    _statusMessageHeight, MessageFont, true);
            }
            else
            {
                var text = args as TextValueEventArgs;
                _displayMessages[0] = text != null ? text.TxtValue : null;
            }
            DrawDisplays(true, false);
        }

        public void DisplayButtonLabel(FPButtonLabelAssignerControl.Location location, ValueEventArgs args)
        {
            int displayX;
            int displayY;
            int displayWidth;
            StringAlignment displayAlign;
            // Only the three listed corners are drawn. Any other location throws. The top-left
            // label may span the full bitmap width, while the bottom labels each get just under
            // half.
            switch (location)
            {
                case FPButtonLabelAssignerControl.Location.TopLeft:
                    displayX = _topLeftButtonLabelX;
                    displayY = _topLeftButtonLabelY;
                    displayWidth = BitmapDisplay.BitmapWidth;
                    displayAlign = StringAlignment.Near;
                    break;
                case FPButtonLabelAssignerControl.Location.BottomLeft:
                    displayX = _bottomLeftButtonLabelX;
                    displayY = _bottomLeftAndRightButtonLabelY;
                    displayWidth = _bottomLeftAndRightButtonLabelWidth;
                    displayAlign = StringAlignment.Near;
                    break;
                case FPButtonLabelAssignerControl.Location.BottomRight:
                    displayX = _topLeftAndRightButtonLabelX;
                    displayY = _bottomLeftAndRightButtonLabelY;
                    displayWidth = _bottomLeftAndRightButtonLabelWidth;
                    displayAlign = StringAlignment.Far;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(location));
            }
            string text;
            // Follow mode blanks every button label. Otherwise an argument that is neither text
            // nor a string list shows "---", and an empty or null list shows nothing.
            if (_interlockFollowsValueDisplay)
            {
                text = null;
            }
            else
            {
                var textArgs = args as TextValueEventArgs;
                if (textArgs != null)
                {
                    text = textArgs.TxtValue;
                }
                else
                {
                    var stringList = args as StringListValueEventArgs;
                    if (stringList != null)
                    {
                        var list = stringList.StringListValue;
                        if (list == null || list.Count < 1)
                        {
                            text = null;
                        }
                        else
                        {
                            text = FindStringToFit(new List<string>(list), displayX, displayY, displayWidth,
                            _buttonLabelFixedHeight, ButtonLabelFont, false);
                        }
                    }
                    else
                    {
                        text = "---";
                    }
                }
            }
            BitmapDisplay.Bitmap.DrawString(text, displayX, displayY, displayWidth, _buttonLabelFixedHeight, ButtonLabelFont, false, displayAlign, StringAlignment.Center, true, false, false);
            BitmapDisplay.Send();
        }

        /// <summary>
        /// Despite its name, clearScreen selects whether the first status row is redrawn, and
        /// displayLegends selects the second. Nothing here clears the bitmap.
        /// </summary>
        private void DrawDisplays(bool clearScreen = true, bool displayLegends = true)
        {
            // Each pass snapshots the fields, draws, then repeats if any field changed during the
            // draw, so the row never stays showing a stale mix of state. An active query takes
            // priority over follow mode, which in turn takes priority over the label.
            while (clearScreen)
            {
                var legendText = _displayMessages[0];
                var followValue = _interlockFollowsValueDisplay;
                var followFlip = _recentlyMoved;
                var valueMessage = _cachedValueMessage;
                var displayText = (followValue) ? "Follow" : legendText;
                displayText = (followFlip) ? valueMessage : displayText;
                BitmapDisplay.Bitmap.DrawString(displayText, _statusMessagePositionX, _statusMessagePositionY, _statusMessageWidth, _statusMessageHeight, MessageFont, true, StringAlignment.Center, StringAlignment.Center, true, false, false);
                if (legendText == _displayMessages[0] && followValue == _interlockFollowsValueDisplay && followFlip == _recentlyMoved && valueMessage == _cachedValueMessage)
                {
                    clearScreen = false;
                }
            }

            // The second row follows the same redraw-until-stable rule. Its inversion follows the
            // fader flip rather than the query state.
            while (displayLegends)
            {
                var legendText = _displayMessages[1];
                bool followValue = _interlockFollowsValueDisplay;
                bool followFlip = _upFaderFlip;
                var displayText = (followValue) ? "Detail" : legendText;
                BitmapDisplay.Bitmap.DrawString(displayText, _statusMessagePositionX, _statusMessagePositionY2, _statusMessageWidth, _statusMessageHeight, MessageFont, true, StringAlignment.Center, StringAlignment.Center, true, followFlip, false);
                if (legendText == _displayMessages[1] && followValue == _interlockFollowsValueDisplay && followFlip == _upFaderFlip)
                {
                    displayLegends = false;
                }
            }

            BitmapDisplay.Send();
        }
        
    }
}
