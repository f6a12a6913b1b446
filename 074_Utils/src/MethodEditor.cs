namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// misc. constants
    /// </summary>
    public class MethodEditor
    {
        /// <summary>
        /// This is a public mutable static, so any caller can change the shared default.
        /// </summary>
        public static double DefaultLongTimeoutMilliseconds = 500.0;
    }
}
