/*
 * Builds console commands that list assignable functions or controls, narrowed by the user's
 * arguments. Each command class's constructor sets Cmd to its argument set and its Execute method.
 * Execute wraps one or more result sources in Query objects and adds filters chosen from the
 * arguments in FreeTemplate or DetachContext. It then prints the results, or, for functions, first
 * tries a CSV export. Queries are disposed through using or a finally block once output ends. The
 * server and subscriber variants use either one source fixed at construction or a delegate that
 * returns sources matching an optional enum argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.Diagnostics.Csv;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// Base for the function-listing commands: it holds the shared switch definitions, the
    /// argument-driven filters and the print-or-export step. Derived constructors must assign Cmd.
    /// </summary>
    internal abstract class TeltanexManagerBuilderType
    {
        /// <summary>
        /// These names serve both to declare the switches below and to look up their values, so
        /// each name must match its Argument.
        /// </summary>
        private const string NameArgumentName = "name";
        private const string RegularityArgumentName = "regularity";
        private const string RegularArgumentName = "regular";
        private const string IndexArgumentName = "index";

        protected static readonly Argument NameArgument = new SwitchValueArgument('n', NameArgumentName, "Function name enclosed in quotes.");
        protected static readonly Argument RegularityArgument = new SwitchValueArgument('a', RegularityArgumentName, "Function AssignerRegularity.");
        protected static readonly Argument RegularArgument = new SwitchValueArgument('r', RegularArgumentName, "Function regular.");
        protected static readonly Argument IndexArgument = new SwitchValueArgument('i', IndexArgumentName, "Function index.");

        protected TeltanexManagerBuilderType()
        {

        }

        /// <summary>
        /// A new array is built on every read, so derived constructors can AddRange it into their
        /// own lists without sharing state. The CSV file path argument is included so the export
        /// step can find a target.
        /// </summary>
        protected static Argument[] FunctionArguments
        {
            get
            {
                return new Argument[]
                {
                    NameArgument, RegularityArgument, RegularArgument, IndexArgument, CsvExtensions.FilePathArgument
                };
            }
        }

        public Cmd Cmd { get; protected set; }

        /// <summary>
        /// Adds at most one filter per argument present; with no arguments the query keeps zero
        /// filters and returns everything. The lambdas capture the parsed locals, which are not
        /// reassigned afterwards, so each filter uses the user's value when the query runs later.
        /// The same query is returned so callers can use this inside Select.
        /// </summary>
        protected virtual Query<AssignableFunction> FreeTemplate(UserArgumentValues arguments, Query<AssignableFunction> query)
        {
            Query<AssignableFunction>.Filter filterByName = null;
            Query<AssignableFunction>.Filter filterByRegularity = null;
            Query<AssignableFunction>.Filter filterByRegular = null;
            Query<AssignableFunction>.Filter filterByIndex = null;

            string name;
            AssignerRegularity regularity;
            int regular;
            int index;

            // The name match is a substring test with string.Contains, which is ordinal and
            // case-sensitive: -n "Pump" matches "MainPump1" but not "mainpump".
            if (arguments.GetValueForArgument(NameArgumentName, out name))
                query.AddFilter(filterByName ?? (filterByName = (functions => from assignable in functions
                                                                               where assignable.Id.Name.Contains(name)
                                                                               select assignable)));

            if (arguments.GetEnumValueForArgument(RegularityArgumentName, out regularity))
                query.AddFilter(filterByRegularity ?? (filterByRegularity = (functions => from assignable in functions
                                                                                           where assignable.Id.Regularity == regularity
                                                                                           select assignable)));

            if (arguments.GetInt32ValueForArgument(RegularArgumentName, out regular))
                query.AddFilter(filterByRegular ?? (filterByRegular = (functions => from assignable in functions
                                                                                     where assignable.Id.Regular == regular
                                                                                     select assignable)));

            if (arguments.GetInt32ValueForArgument(IndexArgumentName, out index))
                query.AddFilter(filterByIndex ?? (filterByIndex = (functions => from assignable in functions
                                                                                 where assignable.Id.Index == index
                                                                                 select assignable)));

            return query;
        }

        /// <summary>
        /// Cached delegate so SelectMany does not allocate a new one on each call.
        /// </summary>
        private static readonly Func<Query<AssignableFunction>, IEnumerable<AssignableFunction>> RunQuery = query => query.Run();

        /// <summary>
        /// The results of all queries are combined and offered to the CSV export first. When the
        /// export reports true, nothing is printed. Otherwise each query is run again and printed
        /// separately.
        /// </summary>
        public void BatchBuildPartition(UserArgumentValues arguments, params Query<AssignableFunction>[] queries)
        {
            if (queries.SelectMany(RunQuery).TryExportToCsvFile(arguments))
                return;

            Action<AssignableFunction> showFunction;

            foreach (Query<AssignableFunction> q in queries)
            {
                // The print style depends on filtering: a query with any filter, for example one
                // given -n, gets the detailed multi-line form, while an unfiltered query gets the
                // shorter two-line form.
                showFunction = q.NumFilters > 0
                                   ? (Action<AssignableFunction>) TeltanexManagerBuilderType.ChangeActivator
                                   : TeltanexManagerBuilderType.ViewResource;

                // Results are printed in blocks of 100 functions.
                ResultOutput.PrintInBlocks(q.Run(), showFunction, 100);
            }
        }

        protected static void ChangeActivator(AssignableFunction function)
        {
            // Detailed form, indented by two spaces.
            function.Show("  ");
            Console.WriteLine(); // Add a single new line for the next function to format a little better.
        }

        protected static void ViewResource(AssignableFunction function)
        {
            // Summary line first, then the ReduceMenuItemAndClearCommand text indented by four
            // spaces.
            Console.WriteLine("{0}", function);
            Console.WriteLine("{0}", function.ReduceMenuItemAndClearCommand("    "));
        }
    }

    /// <summary>
    /// Control-listing command over a single result source. The filters come from DetachContext and
    /// the printing from EditProcess, both inherited from ViewEditorBuilderType.
    /// </summary>
    internal sealed class PaneCollectionBuilderType : ViewEditorBuilderType
    {
        private readonly ResultOutput.GetResults<AssignableControl> copyResults;

        public PaneCollectionBuilderType(string name, string description, ResultOutput.GetResults<AssignableControl> copyResults)
        {
            this.copyResults = copyResults;
            Cmd = new Cmd(name, description, Execute, ViewEditorBuilderType.UncheckDisk);
        }

        private void Execute(UserArgumentValues arguments)
        {
            // The using block disposes the query even when filtering or printing throws.
            using (var query = new Query<AssignableControl>(copyResults))
            {
                DetachContext(arguments, query);

                EditProcess(arguments, query);
            }
        }
    }

    /// <summary>
    /// Function-listing command over a single source, using the base class's filters and the
    /// print-or-export step.
    /// </summary>
    internal sealed class FileConverterBuilderType : TeltanexManagerBuilderType
    {
        private readonly ResultOutput.GetResults<AssignableFunction> copyResults;

        public FileConverterBuilderType(string name, string description, ResultOutput.GetResults<AssignableFunction> copyResults)
        {
            this.copyResults = copyResults;
            Cmd = new Cmd(name, description, Execute, TeltanexManagerBuilderType.FunctionArguments);
        }

        private void Execute(UserArgumentValues arguments)
        {
            using (var query = new Query<AssignableFunction>(copyResults))
            {
                FreeTemplate(arguments, query);

                BatchBuildPartition(arguments, query);
            }
        }
    }

    internal sealed class ServerEditorBuilderType : ViewEditorBuilderType
    {
        /// <summary>
        /// Maps the requested component types to subscriber connections. A null argument requests
        /// all subscribers.
        /// </summary>
        public delegate Dictionary<ComponentType, DriveTokenBuilderType> BookmarkAttributeBuilderType(ComponentType[] componentType);

        private const string SubscriberArgumentName = "subscriber";
        private const string BadArgumentName = "bad";

        private static readonly Argument subscriberArgument = new OptionalArgument(SubscriberArgumentName, "Endpoint type of the subscriber (omit to include all subscribers)");
        private static readonly Argument badArgument = new SwitchArgument('b', BadArgumentName, "List only controls considered \"bad\" (i.e. NULL/failed TX display data)");

        private readonly BookmarkAttributeBuilderType getSubscribers;
        private readonly DriveTokenBuilderType subscriber;

        /// <summary>
        /// When a fixed subscriber is given, the positional subscriber argument is left out,
        /// because the source cannot change. The argument order is: subscriber (if present), then
        /// the UncheckDisk arguments, then -b.
        /// </summary>
        public ServerEditorBuilderType(string name, string description, BookmarkAttributeBuilderType getSubscribers = null, DriveTokenBuilderType subscriber = null)
        {
            this.getSubscribers = getSubscribers;
            this.subscriber = subscriber;

            var args = new List<Argument>();

            if (this.subscriber == null)
                args.Add(subscriberArgument);

            args.AddRange(ViewEditorBuilderType.UncheckDisk);
            args.Add(badArgument);

            Cmd = new Cmd(name, description, Execute, args.ToArray());
        }

        /// <summary>
        /// Base filters are added first. -b then narrows the query further, so both sets apply
        /// together.
        /// </summary>
        protected override Query<AssignableControl> DetachContext(UserArgumentValues arguments, Query<AssignableControl> query)
        {
            base.DetachContext(arguments, query);

            if (arguments.ArgumentIsPresent(BadArgumentName))
                query.AddFilter(FilterBadControls);

            return query;
        }

        private void Execute(UserArgumentValues arguments)
        {
            Dictionary<ComponentType, DriveTokenBuilderType> subscribers;
            ComponentType[] componentTypes;

            if (subscriber != null)
            {
                // The fixed subscriber is keyed by its endpoint type. This cast requires its
                // connection data to be EndpointConnectionData.
                subscribers = new Dictionary<ComponentType, DriveTokenBuilderType>
                {
                    { ((EndpointConnectionData)subscriber.BuildImage.ConnectionData).EndpointType, subscriber }
                };
            }
            else
            {
                // If parsing the subscriber argument throws, a message is printed and the command
                // stops. An absent argument passes null, which asks for all subscribers.
                try
                {
                    ComponentType componentType;
                    componentTypes = arguments.GetEnumValueForArgument<ComponentType>(subscriberArgument.Name, out componentType) ? new[] { componentType } : null;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Invalid subscriber: {0}", e.Message);
                    return;
                }

                // When no fixed subscriber was supplied, the getSubscribers delegate from the
                // constructor is required here.
                subscribers = getSubscribers(componentTypes);

                // A null or empty result ends the command silently, with no output.
                if (subscribers == null || subscribers.Count == 0)
                    return;
            }

            // ToArray materialises the queries so that the instances filtered below are the same
            // ones disposed in finally.
            var queries = subscribers.Values.Select(CreateQuery).ToArray();
            try
            {
                EditProcess(arguments, queries.Select(query => DetachContext(arguments, query)).ToArray());
            }
            finally
            {
                // Runs even if EditProcess throws, so every created query is disposed.
                queries.DisposeAll();
            }
        }

        private static IEnumerable<AssignableControl> FilterBadControls(IEnumerable<AssignableControl> controls)
        {
            // Only ViewSerializerBuilderType controls can pass. Other control types are dropped
            // even when DetachMenuItemAndClearCommand would not apply to them.
            return controls.OfType<ViewSerializerBuilderType>().Where(control => control.DetachMenuItemAndClearCommand());
        }

        private static Query<AssignableControl> CreateQuery(DriveTokenBuilderType subscriberConnection)
        {
            // The query pulls its results from the connection's DetachContext.
            return new Query<AssignableControl>(subscriberConnection.DetachContext);
        }
    }

    /// <summary>
    /// Lists proxy functions from one remote server or several. It mirrors the subscriber command
    /// but uses the function filters and the CSV-capable output.
    /// </summary>
    internal sealed class OptionsHelperBuilderType : TeltanexManagerBuilderType
    {
        public delegate Dictionary<ServerLocation, RegistryOptionsBuilderType> SolutionTreeBuilderType(ServerLocation[] locations);

        private const string RemoteServerArgumentName = "remote server";
        private const string DisconnectedArgumentName = "disconnected";
        private const string UnassignedArgumentName = "unassigned";

        private static readonly Argument remoteServerArgument = new OptionalArgument(RemoteServerArgumentName, "Name of the remote server (omit to include all remote servers).");
        private static readonly Argument disconnectedArgument = new SwitchArgument('d', DisconnectedArgumentName, "Show only proxy functions that are disconnected.");
        private static readonly Argument unassignedArgument = new SwitchArgument('u', UnassignedArgumentName, "Show only proxy functions that are unassigned.");

        private readonly SolutionTreeBuilderType getServers;
        private readonly RegistryOptionsBuilderType server;

        /// <summary>
        /// A fixed server removes the positional remote-server argument. -d and -u are added after
        /// the shared function arguments.
        /// </summary>
        public OptionsHelperBuilderType(string name, string description, SolutionTreeBuilderType getServers = null, RegistryOptionsBuilderType server = null)
        {
            this.getServers = getServers;
            this.server = server;

            var list = new List<Argument>();

            if (server == null)
                list.Add(remoteServerArgument);

            list.AddRange(TeltanexManagerBuilderType.FunctionArguments);
            list.AddRange(new Argument[] { disconnectedArgument, unassignedArgument });

            Cmd = new Cmd(name, description, Execute, list.ToArray());
        }

        /// <summary>
        /// -d and -u each add a filter. Given together, only functions that pass both are kept.
        /// </summary>
        protected override Query<AssignableFunction> FreeTemplate(UserArgumentValues arguments, Query<AssignableFunction> query)
        {
            base.FreeTemplate(arguments, query);

            if (arguments.ArgumentIsPresent(DisconnectedArgumentName))
                query.AddFilter(FilterDisconnected);

            if (arguments.ArgumentIsPresent(UnassignedArgumentName))
                query.AddFilter(FilterUnassigned);

            return query;
        }

        private void Execute(UserArgumentValues arguments)
        {
            Dictionary<ServerLocation, RegistryOptionsBuilderType> servers;

            if (server != null)
                servers = new Dictionary<ServerLocation, RegistryOptionsBuilderType> { { server.DetachDirectory.ServerLocationFromClient, server } };
            else
            {
                // The try also covers the getServers call, so exceptions raised inside it are
                // reported as "Invalid server" too.
                try
                {
                    ServerLocation location;
                    servers = getServers(arguments.GetEnumValueForArgument(remoteServerArgument.Name, out location) ? new[] { location } : null);

                    // Only null stops here. An empty dictionary goes on with zero queries.
                    if (servers == null)
                        return;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Invalid server: {0}", e.Message);
                    return;
                }
            }

            var queries = servers.Values.Select(CreateQuery).ToArray();
            try
            {
                // Filters are added before printing, so -d alone gives a filter count of 1 and
                // selects the detailed print form.
                BatchBuildPartition(arguments, queries.Select(query => FreeTemplate(arguments, query)).ToArray());
            }
            finally
            {
                queries.DisposeAll();
            }
        }

        private static IEnumerable<AssignableFunction> FilterDisconnected(IEnumerable<AssignableFunction> functions)
        {
            // Disconnected means RemoveDriveAndClearCommand equals -1 or
            // RebuildSelectionAndClearCommand returns true. Because || short-circuits, the second
            // call is made only when the first value is not -1.
            return functions.OfType<ServerSetBuilderType>().Where(function => function.RemoveDriveAndClearCommand == -1 || function.RebuildSelectionAndClearCommand());
        }

        private static IEnumerable<AssignableFunction> FilterUnassigned(IEnumerable<AssignableFunction> functions)
        {
            // Unassigned means CheckStoreAndClearCommand is exactly 0. As with the disconnected
            // filter, only ServerSetBuilderType functions can pass.
            return functions.OfType<ServerSetBuilderType>().Where(function => function.CheckStoreAndClearCommand == 0);
        }

        private static Query<AssignableFunction> CreateQuery(RegistryOptionsBuilderType remoteServer)
        {
            // The query draws its results from the remote server's UncheckForm.
            return new Query<AssignableFunction>(remoteServer.UncheckForm);
        }
    }
}
