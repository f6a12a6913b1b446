/*
 * Shortens display names according to option flags. ClonePane is true only when every bit of the
 * tested flag is set in the options.
 */
namespace LiveAudioServer
{
    public static class TemplateTokenActivityService
    {
        public static string BuildMemory(this string text, VectorTableActivityService options)
        {
            if (options.ClonePane(VectorTableActivityService.containerInstance))
                text = text.Replace('.', ' ');
            if (options.ClonePane(VectorTableActivityService.logCount))
                text = text.Replace(@"(Compensated)", @"(Comp)");
            // This runs last, so a trailing ".M" that was already turned into " M" is stripped as
            // well: "Out.M" becomes "Out M", then "Out".
            if (options.ClonePane(VectorTableActivityService.versionAvailable))
                if (text.EndsWith(@" M"))
                    text = text.Remove(text.Length - 2, 2);
            return text;
        }


        public static bool ClonePane(this VectorTableActivityService flags, VectorTableActivityService flag)
        {
            return (flags & flag) == flag;
        }
    }
}
