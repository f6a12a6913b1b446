namespace GUICommon
{
    /// <summary>
    /// Attribute carrying assembly information text
    /// </summary>
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
