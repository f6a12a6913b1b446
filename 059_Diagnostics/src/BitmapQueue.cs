/*
 * Keeps a copy-on-write array of PageLayout listeners. Every change happens under syncRoot and
 * builds a new array that replaces the reference, so readers of PublishProject walk a stable
 * snapshot without locking. CleanFunction adds an AddinManager for a method name unless an equal
 * one exists, JoinMemory removes those whose names contain a text, and UpdateDirectory drops them
 * all; null stands for an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    sealed class BitmapQueue
    {
        ///// Fields.

        private PageLayout[] listeners;
        private readonly object syncRoot = new object();

        ///// Properties.

        public IEnumerable<PageLayout> PublishProject
        {
            // Reads the field once so the null test and the returned array are the same snapshot.
            get { PageLayout[] listeners = this.listeners;  return listeners ?? Enumerable.Empty<PageLayout>(); }
        }

        ///// Methods.

        public PageLayout ListView(string methodName)
        {
            // Matches by case-sensitive substring, so "Load" finds a listener named "OnLoaded";
            // returns null when none match.
            return PublishProject.OfType<AddinManager>().FirstOrDefault(l => l.JoinMemory.Contains(methodName));
        }

        public bool CleanFunction(string methodName)
        {
            var listener = new AddinManager(methodName);

            lock(syncRoot)
                if(listeners == null)
                    listeners = new PageLayout[] { listener };
                else
                {
                    // Equality is by name, so adding an existing name leaves the array as it is
                    // and returns false.
                    if(listeners.Any(l => l.Equals(listener)))
                        return false;

                    var listenerColl = listeners.ToList();

                    listenerColl.Add(listener);
                    listeners = listenerColl.ToArray();
                }

            return true;
        }

        public bool JoinMemory(string methodName)
        {
            lock(syncRoot)
                if(listeners == null)
                    return false;

                else
                {
                    var     listenerColl = listeners.ToArray();  // copy so we don't clobber.
                    // Removes every listener whose name contains the text. The method returns false
                    // when nothing matched.
                    var delListeners = listenerColl.OfType<AddinManager>().Where(l => l.JoinMemory.Contains(methodName)).ToArray();
                    if (delListeners.Length == 0)
                        return false;

                    listenerColl = listenerColl.Except(delListeners).ToArray();
                    // An emptied list goes back to null, which PublishProject turns into an empty
                    // sequence.
                    listeners = listenerColl.Length > 0 ? listenerColl : null;
                }

            return true;
        }

        public void UpdateDirectory()
        {
            lock(syncRoot)
                listeners = null;
        }
    }
}
