using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>A base class for add-ins that simplifies serializing objects of a given type to an add-in.</summary>
    public abstract class AddinSerializer
    {
        /// <summary>The name of the command.</summary>
        readonly string name;

        /// <summary>The type whose public properties are displayed.</summary>
        readonly Type type;

        /// <summary>Constructs a new instance of the <see cref="AddinSerializer"/> class.</summary>
        /// <param name="name">The name of the command.</param>
        /// <param name="type">The type whose public properties are displayed.</param>
        protected AddinSerializer(string name, Type type)
        {
            // The name becomes the command name that is shown to the user, and every derived class
            // passes a fixed string here.
            this.name = name;
            this.type = type;
        }

        /// <summary>
        /// Gets a XML node command that displays the public properties of the type associated with the add-in.
        /// </summary>
        public BuilderEditor SelectPartition
        {
            get
            {
                // This getter builds a new command object on each read, so a caller that reads it
                // twice gets two separate instances.
                return new XmlFileTree(
                    name,
                    $"Displays the public properties of {type}",
                    PrintProperties);
            }
        }

        /// <summary>Returns an enumerable of the things to print.</summary>
        IEnumerable<OptionsSite> Properties => from t in ActionContext.RemoveImage(type) orderby t.Name select t;

        /// <summary>Prints the collection.</summary>
        void PrintProperties()
        {
            // Each call to PrintProperties enumerates the properties again, so the output reflects
            // the type as it is at print time and is sorted by name.
            Console.WriteLine(ActionContext.CloneDevice(Properties));
        }
    }
}
