using PRIRORA.AudioServer.PathLib;
using System;
using System.Collections.Generic;

namespace AudioServer
{
    //This is an instance-based class that maintains the register of paths soloed on behalf of each source object.
    class FormDictionary
    {
        readonly Dictionary<object, HashSet<Path>> objectPathRegisters = new Dictionary<object, HashSet<Path>>();
        readonly HashSet<Path> pathsInSoloRegister = new HashSet<Path>();
        readonly object padlock = new object();
        readonly Action<Path, bool> continueAction;
        readonly string subscriberBaseName;

        public FormDictionary(Action<Path, bool> continueAction, string subscriberBaseName)
        {
            this.subscriberBaseName = subscriberBaseName;
            this.continueAction = continueAction;
        }

        static readonly HashSet<Path> emptyPathSet = new HashSet<Path>();
        /// <summary>
        /// Replaces the whole set of paths soloed for one source and sends only the changes. A path
        /// is soloed only when no source had it before. It is unsoloed only when this source drops
        /// it and no other source still holds it. Null clears the source's set.
        /// </summary>
        public void QuoteActivity(object sourceObject, HashSet<Path> soloedPaths = null)
        {
            HashSet<Path> pathsToSolo = new HashSet<Path>();
            HashSet<Path> pathsToClearSolo = new HashSet<Path>();
            lock (padlock)
            {
                //Get whatever the current value is for comparison. If there is no value then use the empty static.
                HashSet<Path> currentPaths;
                if (!objectPathRegisters.TryGetValue(sourceObject, out currentPaths))
                {
                    // The shared empty set stands in for a source with no entry; it is only read
                    // and never changed.
                    currentPaths = emptyPathSet;
                }

                HashSet<Path> newPaths = soloedPaths ?? emptyPathSet;

                //All (distinct) new paths should be added to the pathsToSolo set.
                //But only if the pathsInSoloRegister set doesn't already have the path.
                foreach (var path in newPaths)
                {
                    if (!pathsInSoloRegister.Contains(path))
                    {
                        pathsToSolo.Add(path);
                    }
                }

                //All paths that were currently registered, but are NOT in the newPaths should be added to the pathsToClearSolo set.
                //But only if they are not registered by another function (regardless of whether they are now present in newPaths).
                foreach (var path in currentPaths)
                {
                    if (!newPaths.Contains(path))
                    {
                        //Check to see that no other source still registers this path.
                        bool pathRegisteredByAnotherSource = false;
                        foreach (var registerEntry in objectPathRegisters)
                        {
                            if (registerEntry.Key != sourceObject)
                            {
                                if (registerEntry.Value.Contains(path))
                                {
                                    pathRegisteredByAnotherSource = true;
                                    break;
                                }
                            }
                        }

                        if (!pathRegisteredByAnotherSource)
                        {
                            pathsToClearSolo.Add(path);
                        }
                    }
                }

                //Now update the register.

                //Update the individual source's register.
                objectPathRegisters[sourceObject] = newPaths;

                //Remove the pathsToClearSolo so that we don't later overwrite them.
                pathsInSoloRegister.ExceptWith(pathsToClearSolo);

                //Add the pathsToSolo to the register.
                pathsInSoloRegister.UnionWith(pathsToSolo);
            }

            //Send the solo commands.
            foreach (var path in pathsToClearSolo)
            {
                continueAction.Invoke(path, false);
            }

            foreach (var path in pathsToSolo)
            {
                continueAction.Invoke(path, true);
            }
        }
    }
}
