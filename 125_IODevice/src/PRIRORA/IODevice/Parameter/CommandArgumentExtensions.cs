/*
 * Maps each command argument to a fixed argument name and help text, and turns an argument into a
 * mandatory, optional or switch argument object built from those strings. Each public method looks
 * its argument up in one static dictionary. That dictionary is filled once, when the type is first
 * used. An argument value that has no entry there makes the dictionary indexer throw
 * KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Parameter
{
    public static class CommandArgumentExtensions
    {
        /// <summary>
        /// Holds the name and help text for one argument. Its setters are internal, so only code in
        /// this assembly can fill it.
        /// </summary>
        public struct CommandStrings
        {
            public string Name { get; internal set; }

            public string Help { get; internal set; }
        }

        /// <summary>
        /// Has five entries: DeviceIoName, IoStyle, IoNumber, ParamName and Value. The IoStyle help
        /// text is built from the names of DeviceIOCollection.IoSlotId when the dictionary is
        /// created, so a name added to that enum appears in the help text.
        /// </summary>
        private static readonly Dictionary<CommandArgument, CommandStrings>
            m_commandStringByArgument = new Dictionary<CommandArgument, CommandStrings>
                                        {
                                            {
                                                CommandArgument.DeviceIoName, new CommandStrings
                                                                              {
                                                                                  Name = "deviceIOName",
                                                                                  Help
                                                                                      =
                                                                                      "Name of the family of I/O within which the parameter is located.",
                                                                              }
                                            },

                                            {
                                                CommandArgument.IoStyle, new CommandStrings
                                                                         {
                                                                             Name = "ioStyle",
                                                                             Help
                                                                                 =
                                                                                 Enum.GetNames(typeof(DeviceIOCollection.IoSlotId)).AsString(),
                                                                         }
                                            },

                                            {
                                                CommandArgument.IoNumber, new CommandStrings
                                                                          {
                                                                              Name = "ioNumber",
                                                                              Help = "1-based number of the device I/O.",
                                                                          }
                                            },

                                            {
                                                CommandArgument.ParamName, new CommandStrings
                                                                           {
                                                                               Name = "paramName",
                                                                               Help = "Name of the parameter.",
                                                                           }
                                            },

                                            {
                                                CommandArgument.Value, new CommandStrings
                                                                       {
                                                                           Name = "value",
                                                                           Help
                                                                               =
                                                                               "Value to set the identified parameter to.",
                                                                       }
                                            },
                                        };

        /// <summary>
        /// Returns only the argument's name, for example "ioNumber" for IoNumber, without building
        /// an argument object.
        /// </summary>
        public static string NameString(this CommandArgument commandArgument)
        {
            return m_commandStringByArgument[commandArgument].Name;
        }

        /// <summary>
        /// Builds a mandatory argument from the mapped name and help, for example ParamName gives
        /// name "paramName" with help "Name of the parameter.".
        /// </summary>
        public static MandatoryArgument BuildMandatoryArgument(this CommandArgument commandArgument)
        {
            CommandStrings commandStrings = m_commandStringByArgument[commandArgument];

            return new MandatoryArgument(commandStrings.Name, commandStrings.Help);
        }

        /// <summary>
        /// Same lookup as BuildMandatoryArgument, but the result is an optional argument.
        /// </summary>
        public static OptionalArgument BuildOptionalArgument(this CommandArgument commandArgument)
        {
            CommandStrings commandStrings = m_commandStringByArgument[commandArgument];

            return new OptionalArgument(commandStrings.Name, commandStrings.Help);
        }

        /// <summary>
        /// Builds a switch argument whose switch character comes from the caller, while the name
        /// and help come from the table. For example, Value with 'v' gives switch 'v' named
        /// "value".
        /// </summary>
        public static SwitchValueArgument BuildSwitchValueArgument(this CommandArgument commandArgument, 
                                                                   char switchChar)
        {
            CommandStrings commandStrings = m_commandStringByArgument[commandArgument];

            return new SwitchValueArgument(switchChar, commandStrings.Name, commandStrings.Help);
        }
    }
}
