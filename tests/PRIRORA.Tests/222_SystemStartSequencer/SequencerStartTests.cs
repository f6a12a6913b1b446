using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using PRIRORA.UtilsLib;
using SystemStartSequencer;
using Xunit;

namespace PRIRORA.Tests.SystemStartSequencer
{
    /// <summary>
    /// What the WPF start reads before its window: the tray icon and logos of the part's Resources
    /// class, and the product platform of the shipped SSSConfig.xml.
    /// </summary>
    public class SequencerStartTests
    {
        private static object Resource(string name) =>
            typeof(DriveStream).Assembly.GetType("SystemStartSequencer.Resources")
                .GetProperty(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void TheTrayIconAndTheLogosLoadFromThePartsResources()
        {
            Assert.IsType<Icon>(Resource("PRIRORA_Icon"));
            // The splash windows' logos (saved as a bitmap for their background) and the exit box's.
            foreach (string logo in new[] { "PRIRORALogo_480x800", "PRIRORALogo_HD1", "PRIRORALogo_SD1", "PRIRORALogo_Small" })
            {
                using (var memory = new MemoryStream())
                {
                    ((Bitmap)Resource(logo)).Save(memory, ImageFormat.Bmp);
                    Assert.True(memory.Length > 0, logo);
                }
            }
        }

        [Fact]
        public void TheShippedConfigsProductPlatformNamesTheHardwareAndTheProductsFiles()
        {
            string platform = XElement.Load(ProcessUtil.ExecutableRelativePathToAbsolute("SSSConfig.xml"))
                .Element("args").Element("arg").Attribute("ProductHardwarePlatform").Value;
            HardwarePlatform hardware = ProcessUtil.HardwarePlatform;
            SoftwarePlatform software = ProcessUtil.SoftwarePlatform;
            try
            {
                // As the start's product platform step reads it: both readers take the value.
                ProcessUtil.InitFromProductHardwarePlatform(platform);
                SystemFilePaths.InitFromProductHardwarePlatform(platform);
                Assert.Equal(HardwarePlatform.PC, ProcessUtil.HardwarePlatform);
                Assert.Equal(SystemFilePaths.ProductFileStructure.TempestLive, SystemFilePaths.AppProductFileStructure);
            }
            finally
            {
                ProcessUtil.SetHardwarePlatform(hardware);
                ProcessUtil.SetSoftwarePlatform(software);
            }
        }
    }
}
