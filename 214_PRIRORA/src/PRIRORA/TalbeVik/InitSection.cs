/*
 * An ordered tree of init steps: a section holds a linked list of IPerformsInit entries, which can
 * themselves be sections, plus an optional final entry. PerformInit runs the entries in list
 * order, on the calling thread or on a thread-pool task when OnSeparateThread is set, and runs the
 * final entry afterwards even when an entry throws. Entries are placed relative to others by name
 * or by reference, and GetInitSection searches the nested sections depth first. Print writes the
 * tree, indenting four spaces per level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    public class InitSection : IPerformsInit
    {
        /// <summary>
        /// At most one. It is kept outside entries, so the name lookups, GetInitSection and
        /// InitEntries never see it.
        /// </summary>
        private IPerformsInit finalEntry;

        private readonly string name;

        private readonly bool onSeparateThread;

        private readonly LinkedList<IPerformsInit> entries = new LinkedList<IPerformsInit>();

        public InitSection(string name, bool onSeparateThread = false)
        {
            this.name = name;
            this.onSeparateThread = onSeparateThread;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public bool OnSeparateThread
        {
            get
            {
                return onSeparateThread;
            }
        }

        /// <summary>
        /// Inserts before the first entry with that name, so AddBefore("B", x) on A, B, C gives A,
        /// x, B, C. If no name matches, an assertion is raised and nothing is inserted.
        /// </summary>
        public void AddBefore(string nextEntryName, IPerformsInit entry)
        {
            var node = entries.FindByName(nextEntryName);
            if (node != null)
                entries.AddBefore(node, entry);
            else
                PriroraAssert.Assert(false, "Could not find entry with name '" + nextEntryName + "' to add before.");
        }

        /// <summary>
        /// LinkedList.Find compares with the default equality comparer and returns the first match.
        /// </summary>
        public void AddBefore(IPerformsInit nextEntry, IPerformsInit entry)
        {
            var node = entries.Find(nextEntry);
            if (node != null)
                entries.AddBefore(node, entry);
            else
                PriroraAssert.Assert(false, string.Format("Could not find entry '{0}' to add before.", nextEntry));
        }

        /// <summary>
        /// Inserts after the first entry with that name, so AddAfter("B", x) on A, B, C gives A, B,
        /// x, C; if no name matches, an assertion is raised instead.
        /// </summary>
        public void AddAfter(string prevEntryName, IPerformsInit entry)
        {
            var node = entries.FindByName(prevEntryName);
            if (node != null)
                entries.AddAfter(node, entry);
            else
                PriroraAssert.Assert(false, "Could not find entry with name '" + prevEntryName + "' to add after.");
        }

        public void AddAfter(IPerformsInit prevEntry, IPerformsInit entry)
        {
            var node = entries.Find(prevEntry);
            if (node != null)
                entries.AddAfter(node, entry);
            else
                PriroraAssert.Assert(false, string.Format("Could not find entry '{0}' to add after.", prevEntry));
        }

        public void AddFirst(IPerformsInit entry)
        {
            entries.AddFirst(entry);
        }

        public void AddLast(IPerformsInit entry)
        {
            entries.AddLast(entry);
        }

        /// <summary>
        /// If the assertion returns, the new entry still replaces the earlier final entry.
        /// </summary>
        public void AddFinal(IPerformsInit entry)
        {
            if (finalEntry != null)
            {
                PriroraAssert.Assert(false, "Already have a final entry of '" + finalEntry.Name + "'.");
            }

            finalEntry = entry;
        }

        /// <summary>
        /// Searches depth first in list order: each child section is checked by name, then its own
        /// subtree, before the next sibling. The section itself never matches, and null means no
        /// match.
        /// </summary>
        public InitSection GetInitSection(string name)
        {
            foreach (var current in entries.OfType<InitSection>())
            {
                if (current.Name == name)
                {
                    return current;
                }

                var init = current.GetInitSection(name);

                if (init != null)
                {
                    return init;
                }
            }

            return null;
        }

        public void PerformInit(InitParameters parameters)
        {
            // On a separate thread, the call returns as soon as the task is queued, so the
            // parent's later entries do not wait for this section unless an event wait pair links
            // them.
            if (OnSeparateThread)
            {
                Task.Run(() =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("InitSection: " + Name);

                            this.RunInit(parameters);
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
            }
            else
                this.RunInit(parameters);
        }

        /// <summary>
        /// The final entry runs after both success and failure; if it throws, its exception
        /// replaces the one from the entries.
        /// </summary>
        private void RunInit(InitParameters parameters)
        {
            try
            {
                this.InitEntries(parameters);
            }
            catch (Exception ex)
            {
                PriroraAssert.Assert(false, string.Format("InitSection '{0}': Initialisation failed with {1}", Name, ex));
                throw;
            }
            finally
            {
                try
                {
                    this.finalEntry?.PerformInit(parameters);
                }
                catch (Exception ex2)
                {
                    PriroraAssert.Assert(false, string.Format("InitSection '{0}': Initialisation finally failed with {1}", Name, ex2));
                    throw;
                }
            }
        }

        public void Print(StringBuilder stringBuilder, string prefix = "")
        {
            stringBuilder.Append(prefix).Append(Name).Append(OnSeparateThread ? " (on separate thread)" : "").AppendLine(":");

            // Each nesting level adds four spaces to the prefix.
            string prefix2 = prefix + "    ";

            foreach (var entry in entries)
            {
                entry.Print(stringBuilder, prefix2);
            }

            if (finalEntry != null)
            {
                stringBuilder.Append(prefix).Append(Name).AppendLine(" finally:");
                finalEntry.Print(stringBuilder, prefix2);
            }
        }

        /// <summary>
        /// Runs the entries in order and stops at the first that throws.
        /// </summary>
        private void InitEntries(InitParameters parameters)
        {
            foreach (var init in entries)
            {
                init.PerformInit(parameters);
            }
        }
    }
}
