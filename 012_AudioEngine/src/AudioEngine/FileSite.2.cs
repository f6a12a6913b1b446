using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Contains a list of channel modules
    /// </summary>
    /// <typeparam name="T">Allow only modules which are derived from this class</typeparam> 
    public class FileSite<T> where T : PathLayout
    {

        /// <summary>
        /// List of modules
        /// </summary>
        private readonly List<T> modules;

        /// <summary>
        /// Config
        /// </summary>
        private readonly BuilderOptions config;

        /// <summary>
        /// Construct this list
        /// </summary>
        /// <param name="config">Config</param>
        /// <param name="count">Number of channels</param>
        internal FileSite(BuilderOptions config, Int32 count)
        {
            // store param values
            this.config = config;

            // create list
            this.modules = new List<T>(count);

            // construct and add modules
            for (int index = 0; index < count; index++)
            {
                // limit creation to channel modules or derivatives of a channel module
                Type moduleType = typeof(T);
                // T must have a public constructor taking (BuilderOptions, Int32); otherwise
                // CreateInstance throws at run time, not at compile time.
                T module = (T)Activator.CreateInstance(moduleType, config, index);                
                
                // The list index doubles as the consumer number, so module n always sits at
                // position n.
                this.modules.Add(module);
            }
        }

        /// <summary>
        /// Gets module at specified index
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Module at index</returns>
        internal T DetachBookmark(Int32 index)
        {
            // Throws ArgumentOutOfRangeException when index is outside 0 to count - 1.
            return modules[index];
        }

        /// <summary>
        /// Number of modules managed by this instance
        /// </summary>
        /// <returns></returns>
        internal Int32 JoinAspect()
        {
            return modules.Count;
        }

        /// <summary>
        /// Find first free module
        /// </summary>
        /// <returns>Module or null if no module exists</returns>
        public T UnregisterEditor()
        {
            // iterate list
            for (int index = 0; index < modules.Count; index++)
            {
                // Hands out the lowest-indexed module whose used flag is clear; returns null when
                // all are taken.
                if (modules[index].RegisterIcon == false)
                {
                    // Resets first and then marks the module used, because DisposeSymbol does not
                    // touch the used flag and the reset state must be what is sent.
                    modules[index].DisposeSymbol();
                    modules[index].RegisterIcon = true;
                    // Sends the fresh state at once so the device matches the module that was just
                    // claimed.
                    modules[index].HideNetwork(config);
                    return modules[index];
                }
            }

            // no channels free
            return null;
        }

        /// <summary>
        /// Frees a module
        /// </summary>
        /// <param name="module">Module to free</param>
        public void InsertPane(T module)
        {
            // free channel
            module.DisposeSymbol();
            // Freeing also resets the parameters and sends them, so the next user does not inherit
            // old settings.
            module.RegisterIcon = false;
            module.HideNetwork(config);
        }

        /// <summary>
        /// Send UDP messages to set each channel state as configured
        /// </summary>
        /// <param name="destination">Message destination address</param>
        internal void LoadControl(BuilderOptions destination)
        {
            // call write config for each channel
            for (int index = 0; index < this.modules.Count; index++)
            {
                // Every module is sent, used or not, so the device gets the state of free modules
                // too.
                this.modules[index].HideNetwork(destination);
            }
        }

        /// <summary>
        /// Send UDP messages to configure the framework
        /// </summary>
        /// <param name="destination">Message destination address</param>
        /// <returns>Boolean indicating writing config successfully</returns>
        internal Boolean QuoteOptions(EditorConverter destination)
        {
            Boolean allWritten = true;

            // attempt to send channels used state
            for (int index = 0; index < this.modules.Count; index++)
            {
                // Only used modules write their config; free ones are skipped.
                if (this.modules[index].RegisterIcon)
                {
                    // A failure clears the result but the loop keeps going, so every used module
                    // still gets its write attempt.
                    allWritten = !this.modules[index].AddView(destination) ? false : allWritten;
                }
            }

            // return 
            return allWritten;

        }

    }

}
