/*
 * Declares an attribute whose one string argument the constructor ignores.
 */
namespace PatchR.Driver
{
  class AssemblyInfoAttribute : System.Attribute
  {
    public AssemblyInfoAttribute(string str) { }
  }
}
