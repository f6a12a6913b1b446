using System;
using System.IO;
using System.Reflection;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.Reflection;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.TempestUtils
{
    /// <summary>
    /// The part's classes are internal and nothing in the build registers them yet, so the tests
    /// reach them by name and put their commands into a level of the process-wide interpreter.
    /// </summary>
    internal static class Part242
    {
        internal static readonly Assembly Assembly = Assembly.Load("PRIRORA.TempestUtils");

        internal static Type Type(string name) => Assembly.GetType("PRIRORA.TempestUtils." + name, true);

        internal static object New(string name) => Activator.CreateInstance(Type(name), nonPublic: true);

        internal static object Call(string type, string method, params object[] args)
        {
            try
            {
                return Type(type).GetMethod(method).Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        internal static string Run(params string[] lines)
        {
            lock (Assembly)
            {
                var oldIn = Console.In;
                var oldOut = Console.Out;
                var output = new StringWriter();
                try
                {
                    Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
                    Console.SetOut(output);
                    Singleton<Interp>.Instance.CmdInterpLoop();
                }
                finally
                {
                    Console.SetIn(oldIn);
                    Console.SetOut(oldOut);
                }
                return output.ToString();
            }
        }
    }

    [Collection("Console")]
    public class ProcessUtilCommandsTests
    {
        static ProcessUtilCommandsTests()
        {
            // The settings file's standard folder depends on the software platform.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            var level = new CmdLevel("TempestProcessUtil", "ProcessUtil commands of TempestUtils");
            level.AddCmd(((ShowPublicStaticPropertiesCommand)Part242.New("ShowSettingsCommand")).Cmd);
            level.AddCmd(((ShowPublicStaticPropertiesCommand)Part242.New("StoreEditorToolbarProvider")).Cmd);
            var write = Part242.New("WriteSettingsCommand");
            level.AddCmd((CmdBase)write.GetType().GetProperty("Command").GetValue(write));
            Singleton<Interp>.Instance.AddCmd(level);
        }

        [Fact]
        public void ShowAndUtilsLibShow_ListTheStaticPropertiesOfProcessUtil()
        {
            var show = Part242.Run("TempestProcessUtil.Show");
            var utilsLibShow = Part242.Run("TempestProcessUtil.UtilsLibShow");

            Assert.Contains("IsInDevelopmentMode", show);
            Assert.Contains(ProcessUtil.ExecutableName, show);
            Assert.Equal(show, utilsLibShow);
        }

        [Fact]
        public void Write_SavesTheSettingsToTheGivenFile()
        {
            var path = Path.Combine(Path.GetTempPath(), "242-settings-" + Guid.NewGuid().ToString("N") + ".cfg");

            var output = Part242.Run("TempestProcessUtil.Write \"" + path + "\"");

            Assert.Contains("Successfully wrote global settings to file at " + path, output);
            Assert.Contains("PretendOnAConsole", File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void Write_IntoAMissingFolder_ReportsTheFailure()
        {
            var path = Path.Combine(Path.GetTempPath(), "242-missing-" + Guid.NewGuid().ToString("N"), "s.cfg");

            var output = Part242.Run("TempestProcessUtil.Write \"" + path + "\"");

            Assert.Contains("ERROR: failed to write global settings to file.", output);
            Assert.False(File.Exists(path));
        }
    }

    [Collection("Console")]
    public class GlobalSettingsFileTests
    {
        static GlobalSettingsFileTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void WriteGlobalSettingsBackup_WritesTheSettingsAsXml()
        {
            var path = Path.Combine(Path.GetTempPath(), "242-backup-" + Guid.NewGuid().ToString("N") + ".cfg");
            var settings = new GlobalSettings { ConnectToDsp = true };

            Assert.True((bool)Part242.Call("GlobalSettingsFile", "WriteGlobalSettingsBackup", settings, path));

            var read = FileSerializableObject<GlobalSettings>.DeserializeViaXmlSerializer(path);
            Assert.True(read.ConnectToDsp);
            Assert.False(read.PretendOnAConsole);
            File.Delete(path);
        }

        [Fact]
        public void WriteGlobalSettingsBackup_RefusesTheStandardFileInAnyForm()
        {
            var standard = (string)Part242.Type("GlobalSettingsFile").GetProperty("DefaultFilePath").GetValue(null);
            var roundabout = Path.Combine(Path.GetDirectoryName(standard), "..", "ConfigFiles", Path.GetFileName(standard));

            Assert.EndsWith(Path.Combine("ConfigFiles", "ProcessUtil.cfg"), standard);
            Assert.Throws<ArgumentException>(() => Part242.Call("GlobalSettingsFile", "WriteGlobalSettingsBackup", new GlobalSettings(), roundabout));
        }
    }
}
