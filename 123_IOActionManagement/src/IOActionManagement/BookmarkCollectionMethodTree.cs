/*
 * Exposes one shared EventOutputAction text-file editor method tree, built the first time
 * OrderMenu is read.
 */
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;
using System;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Internal;

namespace IOActionManagement
{
    class BookmarkCollectionMethodTree : TextFileEditorMethodTree<EventOutputAction>
    {
        /// <summary>
        /// Private, so callers get the instance only through OrderMenu.
        /// </summary>
        BookmarkCollectionMethodTree()
        {
        }

        /// <summary>
        /// Lazy in its default mode runs the factory once, even when several threads read OrderMenu
        /// first.
        /// </summary>
        static readonly Lazy<BookmarkCollectionMethodTree> logCollection = new Lazy<BookmarkCollectionMethodTree>(() => new BookmarkCollectionMethodTree());

        public static BookmarkCollectionMethodTree OrderMenu
        {
            get
            {
                return logCollection.Value;
            }
        }
    }
}
