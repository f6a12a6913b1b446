/*
 * Looks up the row reader and writer for a patch data version. Only
 * DatabaseInfoActivityQueue.CurrentVersion is registered, when the class is first used.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;

namespace PatchRouting
{
    internal static class MenuDesignerActivityQueue
    {
        private static readonly Dictionary<Version, TextFileEditorActivityQueue> handlers;

        static MenuDesignerActivityQueue()
        {
            handlers = new Dictionary<Version, TextFileEditorActivityQueue>();

            handlers.Add(DatabaseInfoActivityQueue.CurrentVersion, new TextFileEditorActivityQueue());
        }

        internal static TextFileEditorActivityQueue FindStore(Version version)
        {
            TextFileEditorActivityQueue handler;
            if (handlers.TryGetValue(version, out handler))
            {
                return handler;
            }
            else
            {
                return null;
            }
        }
    }
}
