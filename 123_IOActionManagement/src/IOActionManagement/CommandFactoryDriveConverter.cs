/*
 * Exposes a single lazily built converter for EventInputAction, derived from
 * ActivatorStackDriveConverter. The class is sealed and its constructor is private, so ListMemory
 * is the only way to obtain it.
 */
using System;
using System.Xml.Serialization;
using PRIRORA.MidiIO;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.IOActionManagement;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    sealed class CommandFactoryDriveConverter : ActivatorStackDriveConverter<EventInputAction>
    {
        private CommandFactoryDriveConverter() { }

        /// <summary>
        /// The instance is created on the first read of ListMemory, and Lazy's default mode runs
        /// the factory once across threads.
        /// </summary>
        static readonly Lazy<CommandFactoryDriveConverter> activeKeywords = new Lazy<CommandFactoryDriveConverter>(() => new CommandFactoryDriveConverter());

        public static CommandFactoryDriveConverter ListMemory
        {
            get { return activeKeywords.Value; }
        }
    }
}
