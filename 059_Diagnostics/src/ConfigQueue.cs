/*
 * Base for commands that print a type's public static properties: SaveStore wraps the given name,
 * a description and ShowProperties into a DeploymentSerializer, and ShowProperties writes the
 * name-sorted properties to the console through ComponentInfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    public abstract class ConfigQueue
    {
        private readonly string name;
        private readonly Type type;

        protected ConfigQueue(string name, Type type)
        {
            Debug.Assert(name != null);
            Debug.Assert(type != null);
            this.name = name;
            this.type = type;
        }

        /// <summary>
        /// A new command object is built on each access; the description embeds the type's full
        /// name.
        /// </summary>
        public StubList SaveStore => new DeploymentSerializer(name, string.Format("Displays the public properties of {0}", type), ShowProperties);

        /// <summary>
        /// Sorted with the default string comparer on Name; values are read by reflection each time
        /// the sequence is enumerated.
        /// </summary>
        private IEnumerable<AssistantScope> SortedProperties => from prop in ComponentInfo.ReplaceCondition(type)
                                                                orderby prop.Name
                                                                select prop;

        private void ShowProperties()
        {
            Console.WriteLine(ComponentInfo.ChangeCondition(SortedProperties));
        }
    }
}
