/*
 * Holds one shared PartitionConverterOutlineAttribute for EventOutputAction, reached through the
 * static SelectAddin property. The private constructor prevents other instances, so every caller
 * gets the same object.
 */
using System;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.IO.MIDI;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal class FormScopeOutlineAttribute : PartitionConverterOutlineAttribute<EventOutputAction>
    {
        private FormScopeOutlineAttribute() { }

        // LOCKCACHE: A working alternative that is thread-safe and efficient after first caller.
        private static readonly System.Lazy<FormScopeOutlineAttribute> parentPath =
            new System.Lazy<FormScopeOutlineAttribute>(
                () => new FormScopeOutlineAttribute());

        /// <summary>
        /// The first read runs the factory lambda, and every later read returns that cached
        /// instance.
        /// </summary>
        public static FormScopeOutlineAttribute SelectAddin { get { return parentPath.Value; } }

    }// CLS::FormScopeOutlineAttribute
} // NMSPC::IOActionManagement
