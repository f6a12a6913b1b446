/*
 * Single shared registry of GpiInputAction hosts, built on the input-action registry base. The
 * private constructor and the Lazy field make SaveView the only way to reach the instance, which
 * is created once, on first access.
 */
using System;
using PRIRORA.TalbeVik.InputActionLib;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Records <see cref="GpiInputAction"/> objects.
    /// </summary>
    internal sealed class OptionsStreamMemoryResolver : ToolboxEditorMemoryResolver<GpiInputAction>
    {
        #region Constructors

        private OptionsStreamMemoryResolver()
        {
        }

        #endregion

        #region Static

        private static readonly Lazy<OptionsStreamMemoryResolver> instance =
            new Lazy<OptionsStreamMemoryResolver>(() => new OptionsStreamMemoryResolver());

        /// <summary>
        /// Gets the singleton instance of this recorder.
        /// </summary>
        public static OptionsStreamMemoryResolver SaveView
        {
            get { return instance.Value; }
        }
        #endregion

    }
}
