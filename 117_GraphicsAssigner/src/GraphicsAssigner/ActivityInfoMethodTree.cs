namespace GraphicsAssigner
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>   DockingPaneStyle Utilities. </summary>
    ////////////////////////////////////////////////////////////////////////////////////////////////////

    internal sealed class ActivityInfoMethodTree
    {
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>   Unique identifier for the docking pane. </summary>
        ///
        /// <remarks>   This is a simple string hash. </remarks>
        ///
        /// <param name="inputValue">   A String to process. </param>
        ///
        /// <returns>   A UInt32. </returns>
        ////////////////////////////////////////////////////////////////////////////////////////////////////

        internal static uint SelectDockingPane(string inputValue)
        {
            // FNV-1a 32-bit offset basis and prime; the xor-then-multiply order is what makes it
            // the 1a variant.
            const uint Start = 2166136261u;
            const uint Prime = 16777619u;

            // A null string hashes to 0, while an empty string yields the offset basis, so the two
            // stay distinct.
            uint hash = 0;
            if (inputValue != null)
            {
                hash = Start;
                for (int i = 0; i < inputValue.Length;++i)
                {
                    // Each UTF-16 char is mixed whole rather than per byte, so results differ from
                    // byte-wise FNV over encoded text; the multiply wraps silently in unchecked
                    // context.
                    hash = (inputValue[i] ^ hash) * Prime;
                }
            }
            return hash;
        }
    }
}
