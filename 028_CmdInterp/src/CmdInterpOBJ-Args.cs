using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// ABC for commands to parse their command args;
    /// unlike option args, command args are not named and end up simply _assigned_ to parameters.
    /// </summary>
    public class TextFileManager : BuilderStack
    {
        /// <summary>
        /// Creates a new mandatory command argument.
        /// </summary>
        /// <param name="camelCaseName">the name of this command argument (string between &lt; &gt;)</param>
        /// <param name="description">the description of this command argument</param>
        /// <param name="context">any arguments needed by the strategy to process the command argument</param>
        public TextFileManager(string camelCaseName, string description, params object[] context)
            : base(camelCaseName, string.Format(description, context))
        {}
        
        /// <summary>
        /// Checks that the passed in arguments suits the strategy
        /// </summary>
        /// <param name="args">command line arguments for the current plugin</param>
        /// <param name="remaining">the remaining command line arguments for further processing</param>
        /// <param name="config">the plugin configuration data</param>
        /// <returns>whether the command line arguments match the strategy or not</returns>
        internal override bool DeployIcon(List<string> args, List<string> remaining, Dictionary<string, string> config)
        {
            if (args.Count == 0)
            {
                Console.WriteLine(" Usage error: no value provided for mandatory argument '" + this.Name + "'");
                return false;
            }
            // Takes the first remaining token as the value for this argument's name.
            string key = args[0];
            // Dictionary.Add throws if this name is already present in config.
            config.Add(this.Name, key);
            // Remove deletes the first equal string, which is args[0] here.
            args.Remove(key);
            return true;
        }

        public override string ToString()
        {
            return String.Format("<{0}>", Name);
        }
    }

    /// <summary>
    /// Defines a optional command argument which value is assigned to its proper position.
    /// </summary>
    public class XmlFileStream : BuilderStack
    {
        /// <summary>
        /// Creates an optional command argument.
        /// </summary>
        /// <param name="camelCaseName">the name of the argument (as shown between '[' ']')</param>
        /// <param name="description">the description found under the "Options" section for this command argument</param>
        /// <param name="context">any arguments needed by the strategy to process the command argument</param>
        public XmlFileStream(string camelCaseName, string description, params object[] context)
            : base(camelCaseName, string.Format(description, context))
        {}

        /// <summary>
        /// Always succeeds: with no tokens left the name is simply absent from config.
        /// </summary>
        internal override bool DeployIcon(List<string> args, List<string> remaining, Dictionary<string, string> config)
        {
            if (args.Count > 0)
            {
                string key = args[0];
                config.Add(this.Name, key);
                args.Remove(key);
            }
            return true;
        }

        public override string ToString()
        {
            return String.Format("[{0}]", Name);
        }
    }
}
