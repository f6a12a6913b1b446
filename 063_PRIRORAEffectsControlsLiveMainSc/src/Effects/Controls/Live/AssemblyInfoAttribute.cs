/*
 * Declares a custom attribute applied with one string argument, which the constructor receives.
 */
namespace Effects.Controls.Live
{
    class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str) {

        }
    }
}
