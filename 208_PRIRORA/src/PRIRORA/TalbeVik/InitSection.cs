using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using RalneRen.AppInit;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    ///     InitSection - can be used to construct a series of initialisation steps.
    /// </summary>
    public class InitSection : IPerformsInit
    {
        /// <summary>
        /// Entries run in list order. Steps can be placed relative to others by name or by
        /// instance, and sections can nest because InitSection is itself IPerformsInit.
        /// </summary>
        [NotNull] private readonly LinkedList<IPerformsInit> entries = new LinkedList<IPerformsInit>();
        private readonly bool waiting;
        [NotNull] private readonly string name;
        /// <summary>
        /// At most one final entry is allowed. It runs after the entries whether they succeed or
        /// fail.
        /// </summary>
        [CanBeNull] private IPerformsInit final;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="name">Name of this section.</param>
        /// <param name="onSeparateThread">If true, initialisation will be performed on a separate thread.</param>
        public InitSection
        (
            [NotNull] string name,
            bool onSeparateThread = false
        )
        {
            this.name = name;
            waiting = onSeparateThread;
        }

        /// <summary>
        ///     Get the name of this section.
        /// </summary>
        [NotNull]
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        ///     True if this initialisation section is on a separate thread.
        /// </summary>
        public bool OnSeparateThread
        {
            get { return waiting; }
        }

        /// <summary>
        ///     Method to add a user entry before an existing entry.
        /// </summary>
        /// <param name="nextEntryName">Name of the existing entry.</param>
        /// <param name="entry">Entry to add.</param>
        public void AddBefore([NotNull] string nextEntryName, [NotNull] IPerformsInit entry)
        {
            // FindByName returns the first match only. If two entries share a name, the insert
            // goes next to the earlier one.
            LinkedListNode<IPerformsInit> node = entries.FindByName(nextEntryName);
            if (node != null)
                entries.AddBefore(node, entry);
            else
                PriroraAssert.Assert(false, "Could not find entry with name '" + nextEntryName + "' to add before.");
        }

        /// <summary>
        ///     Method to add an entry before an existing entry.
        /// </summary>
        /// <param name="nextEntry">Existing entry.</param>
        /// <param name="entry">Entry to add.</param>
        public void AddBefore([NotNull] IPerformsInit nextEntry, [NotNull] IPerformsInit entry)
        {
            LinkedListNode<IPerformsInit> node = entries.Find(nextEntry);
            if (node != null)
                entries.AddBefore(node, entry);
            else
                PriroraAssert.Assert(false, string.Format("Could not find entry '{0}' to add before.", nextEntry));
        }

        /// <summary>
        ///     Add an entry after an existing entry.
        /// </summary>
        /// <param name="prevEntryName">Existing entry.</param>
        /// <param name="entry">Entry to add.</param>
        public void AddAfter([NotNull] string prevEntryName, [NotNull] IPerformsInit entry)
        {
            LinkedListNode<IPerformsInit> node = entries.FindByName(prevEntryName);
            if (node != null)
                entries.AddAfter(node, entry);
            else
                PriroraAssert.Assert(false, "Could not find entry with name '" + prevEntryName + "' to add after.");
        }

        /// <summary>
        ///     Method to add an entry after an existing entry.
        /// </summary>
        /// <param name="prevEntry">Existing entry.</param>
        /// <param name="entry">Entry to add.</param>
        public void AddAfter([NotNull] IPerformsInit prevEntry, [NotNull] IPerformsInit entry)
        {
            LinkedListNode<IPerformsInit> node = entries.Find(prevEntry);
            if (node != null)
                entries.AddAfter(node, entry);
            else
                PriroraAssert.Assert(false, string.Format("Could not find entry '{0}' to add after.", prevEntry));
        }

        /// <summary>
        ///     Method to add an entry at the beginning of the initialisation sequence.
        /// </summary>
        /// <param name="entry">Entry to add.</param>
        public void AddFirst([NotNull] IPerformsInit entry)
        {
            entries.AddFirst(entry);
        }

        /// <summary>
        ///     Method to add an entry at the end of the initialisation sequence.
        /// </summary>
        /// <param name="entry">Entry to add.</param>
        public void AddLast([NotNull] IPerformsInit entry)
        {
            entries.AddLast(entry);
        }

        /// <summary>
        ///     Method to add a finaliser..
        /// </summary>
        /// <param name="entry">Entry to add.</param>
        public void AddFinal([NotNull] IPerformsInit entry)
        {
            if (final != null)
                PriroraAssert.Assert(false, "Already have a final entry of '" + final.Name + "'.");
            final = entry;
        }

        /// <summary>
        ///     Find the InitSection with a given name.
        /// </summary>
        [CanBeNull]
        public InitSection GetInitSection([NotNull] string name)
        {
            // The search is depth-first and only looks at child sections, not at this section's
            // own name. The first match in list order wins, even if the name is used more than
            // once.
            foreach (InitSection initSection in entries.OfType<InitSection>())
            {
                if (initSection.Name == name)
                    return initSection;
                InitSection needed = initSection.GetInitSection(name);
                if (needed != null)
                    return needed;
            }

            return null;
        }

        /// <summary>
        ///     Do the initialisation.
        /// </summary>
        public void PerformInit(InitParameters parameters)
        {
            if (OnSeparateThread)
            {
                // The task is not awaited or stored, so PerformInit returns at once. Any rethrown
                // exception only faults the task, and the caller never observes it.
                Task.Run(() =>
                         {
                             try
                             {
                                 // The debug name is set before any entry runs, so trace output
                                 // from the entries is attributed to this section.
                                 ThreadManager.AddAndSetDebugName("InitSection: " + Name);
                                 PerformEntries(parameters);
                             }
                             catch (Exception ex)
                             {
                                 PriroraAssert.Assert(false, string.Format("InitSection {0}: Initialisation failed with {1}", Name, ex));
                                 throw;
                             }
                             finally
                             {
                                 try
                                 {
                                     // The final entry runs even after a failure. Because it sits
                                     // in the same try as ClearDebugName, a throwing final leaves
                                     // the debug name set.
                                     final?.PerformInit(parameters);
                                     ThreadManager.ClearDebugName();
                                 }
                                 catch (Exception ex)
                                 {
                                     PriroraAssert.Assert(false, string.Format("InitSection {0}: Initialisation finally failed with {1}", Name, ex));
                                     // A throw from inside finally replaces any exception already
                                     // propagating from the entries, so only this one remains.
                                     throw;
                                 }
                             }
                         });
            }
            else
            {
                try
                {
                    // Entries run on the caller's thread, in order. The first exception stops the
                    // remaining entries.
                    PerformEntries(parameters);
                }
                catch (Exception ex)
                {
                    PriroraAssert.Assert(false, string.Format("InitSection {0}: Initialisation failed with {1}", Name, ex));
                    throw;
                }
                finally
                {
                    try
                    {
                        // The final entry runs even when an entry has thrown. If it throws as
                        // well, its exception replaces the original one.
                        final?.PerformInit(parameters);
                    }
                    catch (Exception ex)
                    {
                        PriroraAssert.Assert(false, string.Format("InitSection {0}: Initialisation finally failed with {1}", Name, ex));
                        throw;
                    }
                }
            }
        }

        /// <summary>
        ///     Print out the initialisation elements.
        /// </summary>
        /// <param name="stringBuilder"></param>
        /// <param name="prefix"></param>
        public void Print(StringBuilder stringBuilder, string prefix = "")
        {
            // Sections mark whether they run on a separate thread. Nested entries are indented by
            // four more spaces per level, so nesting shows in the output.
            stringBuilder.Append(prefix).Append(Name).Append(OnSeparateThread ? " (on separate thread)" : "").AppendLine(":");
            string elementPrefix = prefix + "    ";
            foreach (IPerformsInit iPerformsInit in entries)
                iPerformsInit.Print(stringBuilder, elementPrefix);
            if (final != null)
            {
                // The final entry is listed under its own "finally:" heading after all the
                // ordinary entries, matching the order in which it runs.
                stringBuilder.Append(prefix).Append(Name).AppendLine(" finally:");
                final.Print(stringBuilder, elementPrefix);
            }
        }

        private void PerformEntries(InitParameters parameters)
        {
            // The list must not be changed while this loop runs. Doing so from an entry would make
            // the enumerator throw.
            foreach (IPerformsInit iPerformsInit in entries)
                iPerformsInit.PerformInit(parameters);
        }
    }
}
