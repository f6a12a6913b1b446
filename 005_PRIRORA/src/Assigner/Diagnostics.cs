/*
 * Two test commands that list assignable controls or assignable functions. Each stores a results
 * delegate and registers a Cmd with the standard list arguments for its kind. When the command
 * runs, its handler builds a Query over that delegate, adds the filters taken from the user's
 * arguments, runs the queries and then disposes the query.
 */
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Diagnostics;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// A Test command for searching the database for controls
    /// </summary>
    internal sealed class DatabaseTable : ListControlsCommand
    {
        /// <summary>
        /// Fixed at construction and handed to every Query this command creates, so each run draws
        /// results from the same source.
        /// </summary>
        private readonly ResultOutput.GetResults<AssignableControl> GetResults;

        public DatabaseTable(string name, string description, ResultOutput.GetResults<AssignableControl> func)
        {
            GetResults = func;
            // The standard arguments are copied into the array form that Cmd takes.
            this.Cmd = new Cmd(name, description, LoadAssistant, ListControlsCommand.StandardArguments.ToArray());
        }

        private void LoadAssistant(UserArgumentValues argValues)
        {
            // The using block disposes the query even if filtering or running throws.
            using (var query = new Query<AssignableControl>(GetResults))
            {
                // Filters go on before RunQueries so that the run sees them.
                this.AddFiltersToQuery(argValues, query);
                RunQueries(argValues, query);
            }
        }
    }

    /// <summary>
    /// A Test command for searching the database for functions
    /// </summary>
    internal sealed class ConditionDictionary : ListFunctionsCommand
    {
        private readonly ResultOutput.GetResults<AssignableFunction> GetResults;

        public ConditionDictionary(string name, string description, ResultOutput.GetResults<AssignableFunction> func)
        {
            GetResults = func;
            // Same pattern as DatabaseTable, but with the function argument set and
            // AssignableFunction results.
            this.Cmd = new Cmd(name, description, LoadAssistant, ListFunctionsCommand.StandardArguments.ToArray());
        }

        private void LoadAssistant(UserArgumentValues argValues)
        {
            using (var query = new Query<AssignableFunction>(GetResults))
            {
                this.AddFiltersToQuery(argValues, query);
                RunQueries(argValues, query);
            }
        }
    }
}
