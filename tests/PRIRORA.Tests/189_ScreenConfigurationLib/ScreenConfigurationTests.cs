using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using Xunit;

namespace PRIRORA.Tests.ScreenConfigurationLib
{
    public class ScreenConfigurationTests
    {
        const string File1 =
@"<ScreenConfiguration>
  <Screens>
    <ScreenSettings><Id>Internal1</Id><Name>Left</Name><TouchEnabled>true</TouchEnabled><ConnectionType>DisplayPortExternal</ConnectionType><ConnectionIndex>1</ConnectionIndex></ScreenSettings>
  </Screens>
  <Digitizers>
    <DigitizerSettings><Id>Internal1</Id><DigitizerProduct>Panel A</DigitizerProduct></DigitizerSettings>
    <DigitizerSettings><Id>Internal1</Id><DigitizerProduct>Panel B</DigitizerProduct><CollectionId>Col01</CollectionId></DigitizerSettings>
    <DigitizerSettings><Id>Internal2</Id><DigitizerProduct>Panel C</DigitizerProduct></DigitizerSettings>
  </Digitizers>
</ScreenConfiguration>";

        static string WriteFile(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "ScreenConfiguration-" + Guid.NewGuid() + ".xml");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void TheFileGivesEachScreenItsDigitizers()
        {
            var configuration = new ScreenConfiguration(WriteFile(File1));

            var digitizers = configuration.GetDigitizerSettingsForScreenId(ScreenID.Internal1);

            Assert.Equal(new[] { "Panel A", "Panel B" }, Array.ConvertAll(digitizers, d => d.DigitizerProduct));
            Assert.Equal("Col01", digitizers[1].CollectionId);
            Assert.Null(configuration.GetDigitizerSettingsForScreenId(ScreenID.External));
            Assert.Same(configuration, ScreenConfiguration.Instance);
        }

        [Fact]
        public void AMissingOrBrokenFileLeavesTheConfigurationAsItWas()
        {
            var configuration = new ScreenConfiguration(WriteFile(File1));

            configuration.LoadScreenConfigurationXml(Path.Combine(Path.GetTempPath(), "no-such-screens.xml"));
            configuration.LoadScreenConfigurationXml(WriteFile("<ScreenConfiguration><Screens><ScreenSettings><Id>Nowhere</Id>"));

            Assert.Equal(2, configuration.GetDigitizerSettingsForScreenId(ScreenID.Internal1).Length);
        }

        [Fact]
        public void WithoutDisplayConfigurationNoScreenIsPresent()
        {
            // The configured screens are only screens once a display on their connector is found.
            var configuration = new ScreenConfiguration(WriteFile(File1));

            Assert.Empty(configuration.GetScreens());
            Assert.Equal(0, configuration.GetScreenCount());
            Assert.False(configuration.HasScreenType(ScreenID.Internal1));
            Assert.Equal(Rectangle.Empty, configuration.GetBoundsForScreenId(ScreenID.Internal1));
        }

        [Fact]
        public void AWindowIsHeldToItsScreensBounds()
        {
            IntPtr windowPos = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Win32API.WindowPos)));
            try
            {
                Marshal.StructureToPtr(new Win32API.WindowPos { x = 5, y = 6, cx = 100, cy = 100, flags = 0x4 }, windowPos, false);

                ScreenUtils.EnforceWindowPosition(new Rectangle(1920, 0, 1280, 1024), windowPos);

                var moved = (Win32API.WindowPos)Marshal.PtrToStructure(windowPos, typeof(Win32API.WindowPos));
                Assert.Equal(new[] { 1920, 0, 1280, 1024 }, new[] { moved.x, moved.y, moved.cx, moved.cy });
                Assert.Equal(0x4u, moved.flags);
            }
            finally
            {
                Marshal.FreeHGlobal(windowPos);
            }
        }

        [Fact]
        public void DetectedValuesAreNotReadFromTheFileAndOmittedOnesKeepTheirDefaults()
        {
            var serializer = new XmlSerializer(typeof(ScreenSettings));

            var read = (ScreenSettings)serializer.Deserialize(new StringReader(
                @"<ScreenSettings><Name>Left</Name><DeviceName>\\.\DISPLAY1</DeviceName><Index>3</Index><BrightnessDelay>40</BrightnessDelay></ScreenSettings>"));
            var bare = (ScreenSettings)serializer.Deserialize(new StringReader("<ScreenSettings><Name>Right</Name></ScreenSettings>"));

            Assert.Equal("Left", read.Name);
            Assert.Equal(40, read.BrightnessDelay);
            Assert.Null(read.DeviceName);
            Assert.Equal(0, read.Index);
            Assert.Equal(25, bare.BrightnessDelay);
        }

        [Fact]
        public void OnlyPositionSizeAndRotationMakeAScreenDifferent()
        {
            var screen = new ScreenSettings { Bounds = new Rectangle(0, 0, 1920, 1080), Rotation = Win32API.DisplayConfigRotation.Rotate90degrees };

            Assert.False(screen.IsDifferent(new ScreenSettings { Bounds = screen.Bounds, Rotation = screen.Rotation, TouchEnabled = true, Name = "Other" }));
            Assert.True(screen.IsDifferent(new ScreenSettings { Bounds = new Rectangle(1920, 0, 1920, 1080), Rotation = screen.Rotation }));
            Assert.True(screen.IsDifferent(new ScreenSettings { Bounds = screen.Bounds, Rotation = Win32API.DisplayConfigRotation.Rotate180Degress }));
        }

        [Fact]
        public void ADigitizerFilterAcceptsWhatItLeavesUnset()
        {
            var any = new DigitizerSettings();
            Assert.True(any.IsValidCollection(@"\\?\hid#vid_0eef&col02"));
            Assert.True(any.IsValidVendorAndProductId(1, 2));
            Assert.True(any.IsValidTouchPort(7));
            Assert.True(any.IsValidTouchLocation("Port_#0002.Hub_#0001"));

            // One id alone is not a constraint.
            Assert.True(new DigitizerSettings { TouchVendorId = "0EEF" }.IsValidVendorAndProductId(1, 2));
        }

        [Fact]
        public void ADigitizerFilterMatchesHexIdsPortCollectionAndLocation()
        {
            var filter = new DigitizerSettings { TouchVendorId = "0EEF", TouchProductId = "7A1F", TouchPortNumber = 3, CollectionId = "Col02", TouchLocation = "Hub_#0001" };

            Assert.True(filter.IsValidVendorAndProductId(0x0EEF, 0x7A1F));
            Assert.False(filter.IsValidVendorAndProductId(0x0EEF, 0x7A10));
            Assert.True(filter.IsValidTouchPort(3));
            Assert.False(filter.IsValidTouchPort(4));
            Assert.True(filter.IsValidCollection(@"\\?\HID#VID_0EEF&COL02#7"));
            Assert.False(filter.IsValidCollection(@"\\?\HID#VID_0EEF&COL01#7"));
            Assert.True(filter.IsValidTouchLocation("Port_#0002.Hub_#0001"));
            Assert.False(filter.IsValidTouchLocation("Port_#0002.hub_#0001"));
            Assert.Equal(0, new DigitizerSettings { TouchVendorId = "nothex" }.VendorId);
        }
    }
}
