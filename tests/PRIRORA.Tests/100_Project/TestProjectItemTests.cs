using PRIRORA.ProjectLib;
using PRIRORA.Tests.CmdInterp;
using Xunit;

namespace PRIRORA.Tests.ProjectLib
{
    /// <summary>
    /// The test project item of the project client registers its commands at the "Projects"
    /// command level, where they answer when typed.
    /// </summary>
    [Collection("Console")]
    public class TestProjectItemTests
    {
        [Fact]
        public void ItsCommandsAnswerAtTheProjectsLevel()
        {
            new TestProjectItem();

            string output = InterpTests.RunLines(interp => interp.CmdInterpLoop(), "Projects.Help");

            Assert.Contains("Add test index item", output);
            Assert.Contains("Remove test index item", output);
            Assert.Contains("Set data on indexed items", output);
            Assert.Contains("Show items", output);
        }
    }
}
