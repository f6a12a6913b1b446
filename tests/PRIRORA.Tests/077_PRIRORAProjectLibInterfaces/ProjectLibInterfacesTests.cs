using System;
using System.IO;
using ProjectItemMemento = PRIRORA.NetworkTypes.ProjectItemMemento;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ProjectLibInterfaces
{
    [Collection("Console")]
    public class ProjectLibInterfacesTests
    {
        private sealed class Projects : IProvidesProjects
        {
            public IProjectServer TheServer => null;
            public IProjectClient TheClient => null;
        }

        private sealed class Item : IProjectItem
        {
            public void Save(out ProjectItemMemento itemMemento) { itemMemento = null; }
            public void Load(ProjectItemMemento itemMemento) { }
            public void WaitForLoadCompletion() { }
            public void Clear() { }
            public void SafeShutdown() { }
            public void WaitForSafeShutdownCompletion() { }
            public bool CheckValidDataVersion(int dataMajorVer) => true;
            public string Name() => "Mixer";
            public string FileName() => "mixer.dat";
            public int DataMajorVersion() => 3;
            public int DataMinorVersion() => 1;
            public bool UnsavedData() => true;
            public void ClearUnsavedDataFlag() { }
        }

        [Fact]
        public void ProjectHolderHandsOutTheRegisteredProviderAndRefusesASecond()
        {
            var projects = new Projects();
            ProjectHolder.RegisterProjects(projects);

            Assert.Same(projects, ProjectHolder.Instance);
            Assert.Throws<PriroraAssert.PriroraAssertionFailureException>(() => ProjectHolder.RegisterProjects(new Projects()));
        }

        [Fact]
        public void ShowWritesTheItemsNameFileUnsavedFlagAndVersion()
        {
            var output = new StringWriter();
            var original = Console.Out;
            Console.SetOut(output);
            try
            {
                ProjectItemHelpers.Show(new Item(), "> ");
            }
            finally
            {
                Console.SetOut(original);
            }

            var text = output.ToString();
            Assert.Contains("> Name: \"Mixer\"", text);
            Assert.Contains("> FileName: \"mixer.dat\"", text);
            Assert.Contains("> UnsavedData: True", text);
            Assert.Contains("> Version: 3.1", text);
        }
    }
}
