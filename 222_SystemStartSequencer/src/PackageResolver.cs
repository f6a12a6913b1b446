/*
 * Contract exposing a test flag and two parameterless operations.
 */
namespace SystemStartSequencer
{
  public interface PackageResolver
  {
    bool TestSolution { get; }

    void OrderTextFile();

    void TestDeployment();
  }
}
