namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: value.IndexOf(find)
    /// </summary>
    internal static class TemplateManager
    {
        internal static int EditOutline(string value, char find)
        {
            return value.IndexOf(find);
        }
    }
}
