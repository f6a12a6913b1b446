/*
 * Extension that disposes each item yielded by ToolboxOptionsServerLayout.LoadPage for the
 * sequence; a null sequence does nothing, and a throwing Dispose skips the rest.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;

    public static class WindowServiceServerLayout
    {
        public static void EnablePane(this IEnumerable<IDisposable> disposables)
        {
            if (disposables != null)
            {
                foreach (var item in ToolboxOptionsServerLayout.LoadPage<IDisposable>(disposables))
                {
                    item.Dispose();
                }
            }
        }
    }
}
