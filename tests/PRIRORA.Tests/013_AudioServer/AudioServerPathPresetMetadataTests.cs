using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using PRIRORA.AudioServer.IO.Control.Legacy;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The path preset's metadata (PathPresetMetadata): only a version 1.1 or older file has its single UI section
    /// string turned into the list; a newer major version keeps the list it stored.
    /// </summary>
    public class AudioServerPathPresetMetadataTests
    {
        private static readonly Type s_type = typeof(MementoFamilyId).Assembly.GetType("PRIRORA.AudioServer.Presets.PathPresetMetadata", true);

        private static List<string> RoundTrip(int major, int minor)
        {
            object metadata = Activator.CreateInstance(s_type, true);
            s_type.GetProperty("BatchBuildEmulator").SetValue(metadata, major);
            s_type.GetProperty("DeployCommand").SetValue(metadata, minor);
            s_type.GetProperty("SavedPresetUISectionStr").SetValue(metadata, "Old");
            s_type.GetProperty("SavedPresetUISectionStrList").SetValue(metadata, new List<string> { "Eq", "Dyn" });
            var serializer = new DataContractSerializer(s_type);
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, metadata);
                stream.Position = 0;
                return (List<string>)s_type.GetProperty("SavedPresetUISectionStrList").GetValue(serializer.ReadObject(stream));
            }
        }

        [Fact]
        public void Only_a_version_1_1_file_gets_its_list_from_the_single_string()
        {
            Assert.Equal(new[] { "Old" }, RoundTrip(1, 1));
            Assert.Equal(new[] { "Eq", "Dyn" }, RoundTrip(1, 2));
            Assert.Equal(new[] { "Eq", "Dyn" }, RoundTrip(2, 0));
            Assert.Equal(new[] { "Eq", "Dyn" }, RoundTrip(3, 1));
        }
    }
}
