/*
 * Counts how many times each string name has been added, keeping the counts in the inherited
 * dictionary and guarding every access with a lock on it. Instances are taken from a static
 * DriveInvoker and handed back to it by Free.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    internal class ToolboxQueue : DatabaseService<Dictionary<string, uint>, KeyValuePair<string, uint>>
    {
        private static readonly DriveInvoker<ToolboxQueue> pool = new DriveInvoker<ToolboxQueue>(true);

        public static ToolboxQueue FormatAction()
        {
            // Gets an instance from the shared static pool rather than constructing one.
            return pool.ResolveCommand();
        }

        public string[] ResolveCommand
        {
            get
            {
                // Copies the names into a new array under the lock, so later additions do not
                // change an array already returned.
                lock (generatorHeader)
                {
                    return generatorHeader.Keys.Distinct().ToArray();
                }
            }
        }

        public void AddDrive(string name)
        {
            lock (generatorHeader)
            {
                uint count;
                // The first add of a name stores 1 and each later add increments it; adding "a"
                // twice gives 2. Because uint arithmetic is unchecked by default, the count would
                // wrap to 0 after uint.MaxValue.
                if (generatorHeader.TryGetValue(name, out count))
                {
                    generatorHeader[name] = ++count;
                    return;
                }

                generatorHeader[name] = 1;
            }
        }

        public uint FreeClient(string name)
        {
            lock (generatorHeader)
            {
                uint count;
                // Names that were never added report 0.
                return (uint)(generatorHeader.TryGetValue(name, out count) ? count : 0);
            }
        }

        public override void Free()
        {
            // Passes this instance back to the pool without clearing the counts.
            pool.AddDrive(this);
        }
    }
}
