using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.DeviceManagement.IO.Faders;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.DeviceManagement;
using PRIRORA.USBTiles;
using Xunit;
using FontList = PRIRORA.USBTiles.TileBitmapDisplayFonts.FontList;

namespace PRIRORA.Tests.USBTiles
{
    public class TileBitmapTests
    {
        /// <summary>What the tile's LCD receives for the bitmap: a byte per column and 8-row band.</summary>
        private static byte[] Lcd(TileBitmap bitmap) => TileBitmap.RenderColourBitmapDataToLcdBuffer(bitmap.CopyToSystemMemory());

        private static byte[] Drawn(int width, int height, string text, int maxWidth, int maxHeight, FontList fonts, bool invert = false)
        {
            using (var bitmap = new TileBitmap(width, height))
            {
                bitmap.DrawString(text, 0, 0, maxWidth, maxHeight, fonts, invertColour: invert);
                return Lcd(bitmap);
            }
        }

        [Fact]
        public void TextDrawnOnTheBitmapReachesTheLcdBufferAsItsGlyph()
        {
            using (var bitmap = new TileBitmap(8, 8))
            {
                Assert.True(bitmap.DrawString("i", 0, 0, 8, 8, FontList.Small, alignment: StringAlignment.Near, verticalAlignment: StringAlignment.Near));

                // The small 'I' is three columns wide and five rows high: bars top and bottom, a stem between.
                Assert.Equal(new byte[] { 0x11, 0x1F, 0x11, 0, 0, 0, 0, 0 }, Lcd(bitmap));
            }
        }

        [Fact]
        public void TheLargestOfTheGivenFontsThatFitsIsUsed()
        {
            var both = FontList.Small | FontList.LargeBold;

            Assert.Equal(Drawn(48, 32, "AB", 48, 32, FontList.LargeBold), Drawn(48, 32, "AB", 48, 32, both));
            Assert.Equal(Drawn(48, 32, "AB", 48, 8, FontList.Small), Drawn(48, 32, "AB", 48, 8, both));
            Assert.NotEqual(Drawn(48, 32, "AB", 48, 32, FontList.Small), Drawn(48, 32, "AB", 48, 32, both));
        }

        [Fact]
        public void TextTooLongForTheLineIsAbbreviatedOrLosesItsVowels()
        {
            // One small-font line 20 pixels wide: CHANNEL and BANANA do not fit, CHAN and BNN do.
            Assert.Equal(Drawn(20, 8, "CHAN", 20, 5, FontList.Small), Drawn(20, 8, "Channel", 20, 5, FontList.Small));
            Assert.Equal(Drawn(20, 8, "BNN", 20, 5, FontList.Small), Drawn(20, 8, "Banana", 20, 5, FontList.Small));
        }

        [Fact]
        public void TextThatFitsNoFontIsNotDrawnAndItsAreaIsCleared()
        {
            using (var bitmap = new TileBitmap(8, 8))
            {
                bitmap.FillRectangle(TileBitmap.OnBrush, 0, 0, 8, 8);

                Assert.False(bitmap.DrawString("WWW", 0, 0, 8, 4, FontList.Small));
                Assert.False(bitmap.DrawString("I", 0, 4, 8, 4, FontList.None));

                Assert.Equal(new byte[8], Lcd(bitmap));
            }
        }

        [Fact]
        public void InvertedTextIsLightOnDarkAndTheSharedGlyphTurnsBackForPlainText()
        {
            // The 3 x 5 area is filled dark and the 'I' left light in it.
            Assert.Equal(new byte[] { 0x0E, 0x00, 0x0E, 0, 0, 0, 0, 0 }, Drawn(8, 8, "I", 3, 5, FontList.Small, invert: true));
            Assert.Equal(new byte[] { 0x11, 0x1F, 0x11, 0, 0, 0, 0, 0 }, Drawn(8, 8, "I", 3, 5, FontList.Small));
        }

        [Fact]
        public void ASegmentBarIsCentredInItsAreaFromTheGivenColumn()
        {
            using (var bitmap = new TileBitmap(48, 8))
            {
                // Three 6-pixel segments and the border make a 20-pixel bar, filling columns 24 to 43.
                Assert.True(bitmap.DrawIndividualSegmentsBar(new[] { true, false, true }, false, 24, 0, 20, 8));

                var lcd = Lcd(bitmap);
                Assert.All(lcd.Take(24), column => Assert.Equal(0, column));
                Assert.Equal(0xFF, lcd[24]);
                Assert.Equal(0xFF, lcd[43]);
            }
        }

        [Fact]
        public void AColouredPixelIsLitByItsRedGreenAndBlueBrightness()
        {
            using (var bitmap = new TileBitmap(8, 8))
            using (var red = new SolidBrush(Color.FromArgb(255, 0, 0)))
            {
                // Red weighs 0.3: a brightness of 76 is dark enough to light every pixel.
                bitmap.FillRectangle(red, 0, 0, 8, 8);

                Assert.Equal(Enumerable.Repeat((byte)0xFF, 8).ToArray(), Lcd(bitmap));
            }
        }

        [Fact]
        public void StringsAreMeasuredWithTheFontsSpacingAndUnknownCharactersTakeTheBlockGlyph()
        {
            TileBitmapDisplayFonts.CalcStringDimensions("II", FontList.Small, out var width, out var height);
            Assert.Equal(7, width);
            Assert.Equal(5, height);

            TileBitmapDisplayFonts.CalcStringDimensions(new[] { "I", "II" }, FontList.Small, out width, out height);
            Assert.Equal(7, width);
            Assert.Equal(11, height);

            Assert.Equal(4, TileBitmapDisplayFonts.GetCharWidth('\u4E00', FontList.Small));
            Assert.Throws<ArgumentOutOfRangeException>(() => TileBitmapDisplayFonts.GetFont(FontList.Small | FontList.Medium));
        }
    }

    public class TileControlTests
    {
        /// <summary>A function that keeps what its controls send and can show values on them.</summary>
        private sealed class Function : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public Function(string name) : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch) { }

            protected override void Input(ValueEventArgs e)
            {
                lock (Inputs) Inputs.Add(e);
            }

            public SwitchEventType[] Switches()
            {
                lock (Inputs) return Inputs.OfType<SwitchValueEventArgs>().Select(s => s.SwitchValue).ToArray();
            }
        }

        private static List<LedStatus> Leds(EventAssignerControl control)
        {
            var leds = new List<LedStatus>();
            control.DisplayChanged += (s, e) => { if (e is LedValueEventArgs led) lock (leds) leds.Add(led.LedStatus); };
            return leds;
        }

        [Fact]
        public void ATileSwitchSendsPressAndReleaseAndADisconnectReleasesAHeldSwitch()
        {
            var assigner = Surface.TheAssigner;
            var input = new TileInput();
            var control = new TileSwitchAssignerControl(Surface.Unique("TileSwitch"), AssignerRegularity.PerConsole, 0, 0, input);
            var function = new Function(Surface.Unique("SwitchFunction"));
            assigner.AssignById(control, function.Id);

            input.HandleEvent(1);
            input.HandleEvent(0);
            control.HandleTileDisconnect();
            input.HandleEvent(1);
            control.HandleTileDisconnect();
            control.HandleTileDisconnect();

            Assert.Equal(new[] { SwitchEventType.Press, SwitchEventType.Release, SwitchEventType.Press, SwitchEventType.Release },
                function.Switches());
        }

        [Fact]
        public void ATileLatchSwitchLightsItsDisplaysWhileTheSwitchIsOn()
        {
            var assigner = Surface.TheAssigner;
            var input = new TileInput();
            var function = new TileLatchSwitchAssignerFunction(Surface.Unique("Latch"), AssignerRegularity.PerConsole, 0, 0, input);
            var led = new EventAssignerControl(Surface.Unique("LatchLed"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(led, function.Id);
            var leds = Leds(led);

            input.HandleEvent(1);
            input.HandleEvent(0);

            lock (leds) Assert.Equal(new[] { LedStatus.On, LedStatus.Off }, leds.ToArray());
        }

        [Fact]
        public void TheBacklightControlHandsOnlyColoursToItsSetter()
        {
            var assigner = Surface.TheAssigner;
            var colours = new List<BacklightColour>();
            var control = new BacklightColourAssignerControl(c => colours.Add(c), Surface.Unique("Backlight"), AssignerRegularity.PerConsole, 0, 0);
            var function = new Function(Surface.Unique("BacklightFunction"));
            assigner.AssignById(control, function.Id);

            function.SendToDisplays(EnumValueEventArgs<BacklightColour>.GetEnumValueEventArgs(BacklightColour.Red));
            function.SendToDisplays(new IntValueEventArgs(3));
            function.SendToDisplays(EnumValueEventArgs<BacklightColour>.GetEnumValueEventArgs(BacklightColour.Blue));

            Assert.Equal(new[] { BacklightColour.Red, BacklightColour.Blue }, colours.ToArray());
        }

        [Fact]
        public void ALatchLedShownOnTheTestModeAdaptorSetsTheWrappedTestFunction()
        {
            var assigner = Surface.TheAssigner;
            var test = new TestPushSwitchFunction(Surface.Unique("TestLatch"), AssignerRegularity.PerConsole, 0, 0);
            var adaptor = new TestModeLatchSwitchControlAdaptor(Surface.Unique("Adaptor"), AssignerRegularity.PerConsole, 0, 0, test);
            var led = new EventAssignerControl(Surface.Unique("TestLed"), AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(led, test.Id);
            test.TestMode = TileTestModeType.Interactive;
            var leds = Leds(led);

            adaptor.Display(LedValueEventArgs.On);
            adaptor.Display(LedValueEventArgs.Off);

            lock (leds) Assert.Equal(new[] { LedStatus.On, LedStatus.Off }, leds.ToArray());
        }

        [Fact]
        public void AFaderDrivenToAPositionHasItsMotorSwitchedOffWhenItsTileDisconnects()
        {
            var tile = new TestTile(0x0249);
            var motor = new FaderMotorEnable(tile, 1);
            var fader = new FaderController(0, motor, tile.Fader);

            fader.SetPosition(FaderController.MaxFaderPosition / 2);
            Assert.True(motor.Enable);

            fader.HandleTileDisconnect();

            // left on, the fader board would drive the fader to one end when the tile comes back
            Assert.False(motor.Enable);
        }
    }
}
