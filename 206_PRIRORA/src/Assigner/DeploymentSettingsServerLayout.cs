/*
 * Defines console commands that list assignable functions or controls, with optional filters
 * chosen by command-line switches. Each command's constructor builds a TreeNodeSerializer from its
 * switch set and its Execute method. Execute either wraps a single bound client or obtains a set
 * of clients through a lookup delegate. It creates one ToolbarToken per client, lets the filter
 * step register a filter method on each token for every switch present, and then hands the tokens
 * to the print step. The function commands share the filter and print steps of
 * DeploymentSettingsServerLayout; the control commands build on SolutionDictionaryServerLayout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Assigner
{
    internal abstract class DeploymentSettingsServerLayout
    {
        /// <summary>
        /// These switch names are looked up in DriveInfo by string, so each must stay equal to the
        /// long name given to the matching PartitionScope below, or the filter will never see its
        /// switch.
        /// </summary>
        private const string NameSwitch = "name";
        private const string RegularitySwitch = "regularity";
        private const string RegularSwitch = "regular";
        private const string IndexSwitch = "index";

        protected static readonly BuilderStack firstName =
            new PartitionScope('n', "name", "Function name enclosed in quotes.");

        protected static readonly BuilderStack filterInitialized =
            new PartitionScope('a', "regularity", "Function AssignerRegularity.");

        protected static readonly BuilderStack timerInstance =
            new PartitionScope('r', "regular", "Function regular.");

        protected static readonly BuilderStack firstKeywords = new PartitionScope('i', "index", "Function index.");

        /// <summary>
        /// Returns a fresh array on each call, so callers such as EditorServerLayout can copy it
        /// into their own option list without sharing state.
        /// </summary>
        protected static BuilderStack[] ExitPlugin
        {
            get
            {
                return new[]
                {firstName, filterInitialized, timerInstance, firstKeywords, DriveAttribute.activeManager};
            }
        }

        private TreeNodeSerializer cmd;

        public TreeNodeSerializer Cmd
        {
            get { return cmd; }
            protected set { cmd = value; }
        }

        /// <summary>
        /// Reads each switch into a fresh FunctionFilter and, only when the switch is present,
        /// registers the matching FilterBy method on the token. The filter's fields are written
        /// through out parameters before any delegate runs, and a field whose switch is absent is
        /// never consulted. Overrides call this first and then add their own filters.
        /// </summary>
        protected virtual ToolbarToken<AssignableFunction> CloseFunction(DriveInfo args,
            ToolbarToken<AssignableFunction> token)
        {
            FunctionFilter filter = new FunctionFilter();

            // Name is taken as the raw quoted string; matching is done later by MatchesName.
            if (args.UncheckMethod(NameSwitch, out filter.Name))
            {
                token.DisconnectAspect(filter.FilterByName);
            }

            if (args.GenerateDockingPane<AssignerRegularity>(RegularitySwitch,
                out filter.Regularity))
            {
                token.DisconnectAspect(filter.FilterByRegularity);
            }

            // The regular and index switches both parse to int and compare exactly, unlike the
            // substring match used for name.
            if (args.ExitActivator(RegularSwitch, out filter.Regular))
            {
                token.DisconnectAspect(filter.FilterByRegular);
            }

            if (args.ExitActivator(IndexSwitch, out filter.Index))
            {
                token.DisconnectAspect(filter.FilterByIndex);
            }

            return token;
        }

        /// <summary>
        /// If DriveAttribute.DisconnectAspect returns true for the combined items of all tokens,
        /// nothing is printed and the method returns. Otherwise each token is printed on its own,
        /// in the order given.
        /// </summary>
        public void BatchBuildIcon(DriveInfo args, params ToolbarToken<AssignableFunction>[] tokens)
        {
            if (
                DriveAttribute.DisconnectAspect(
                    tokens.SelectMany(token => token.QuoteReference()),
                    args))
            {
                return;
            }

            foreach (ToolbarToken<AssignableFunction> token in tokens)
            {
                // The format is chosen per token: a positive PrintStub selects the compact
                // ChangeGroup layout, and zero or a negative value selects the two-line QuoteAddin
                // layout.
                Action<AssignableFunction> print = token.PrintStub > 0
                    ? (Action<AssignableFunction>) ChangeGroup
                    : QuoteAddin;

                ComponentProvider.LoadPage(token.QuoteReference(), print, 100);
            }
        }

        /// <summary>
        /// Prints the function with a two-space indent and then ends the line.
        /// </summary>
        protected static void ChangeGroup(AssignableFunction function)
        {
            function.Show("  ");
            Console.WriteLine();
        }

        /// <summary>
        /// Prints the function's string form, then the text CloseDevice returns for a four-space
        /// indent, as a second line.
        /// </summary>
        protected static void QuoteAddin(AssignableFunction function)
        {
            Console.WriteLine("{0}", function);
            Console.WriteLine("{0}", function.CloseDevice("    "));
        }

        /// <summary>
        /// Holds the switch values for one command run; each FilterBy method is passed as a method
        /// group, so it reads these fields when the token applies it.
        /// </summary>
        private sealed class FunctionFilter
        {
            public string Name;
            public AssignerRegularity Regularity;
            public int Regular;
            public int Index;

            public IEnumerable<AssignableFunction> FilterByName(IEnumerable<AssignableFunction> functions)
            {
                return functions.Where(MatchesName);
            }

            public IEnumerable<AssignableFunction> FilterByRegularity(IEnumerable<AssignableFunction> functions)
            {
                return functions.Where(MatchesRegularity);
            }

            public IEnumerable<AssignableFunction> FilterByRegular(IEnumerable<AssignableFunction> functions)
            {
                return functions.Where(MatchesRegular);
            }

            public IEnumerable<AssignableFunction> FilterByIndex(IEnumerable<AssignableFunction> functions)
            {
                return functions.Where(MatchesIndex);
            }

            /// <summary>
            /// string.Contains is an ordinal, case-sensitive substring test: with Name "Item",
            /// "AddItem" and "ItemCount" match but "item" does not.
            /// </summary>
            public bool MatchesName(AssignableFunction function)
            {
                return function.Id.Name.Contains(Name);
            }

            public bool MatchesRegularity(AssignableFunction function)
            {
                return function.Id.Regularity == Regularity;
            }

            public bool MatchesRegular(AssignableFunction function)
            {
                return function.Id.Regular == Regular;
            }

            public bool MatchesIndex(AssignableFunction function)
            {
                return function.Id.Index == Index;
            }
        }
    }

    /// <summary>
    /// Lists controls through the base class's filter (UpdateDisk) and print (EditDrive) steps,
    /// using the base switch set ShowXmlFile.
    /// </summary>
    internal sealed class StoreTypeServerLayout : SolutionDictionaryServerLayout
    {
        private readonly ComponentProvider.ConfigSerializer<AssignableControl> clientFactory;

        public StoreTypeServerLayout(string name, string description,
            ComponentProvider.ConfigSerializer<AssignableControl> factory)
        {
            clientFactory = factory;
            Cmd = new TreeNodeSerializer(name, description, new MethodAttribute(Execute),
                ShowXmlFile);
        }

        /// <summary>
        /// The token is created from the factory and disposed when the using block ends, after
        /// filtering and printing.
        /// </summary>
        private void Execute(DriveInfo args)
        {
            using (ToolbarToken<AssignableControl> assignerClient = new ToolbarToken<AssignableControl>(clientFactory))
            {
                UpdateDisk(args, assignerClient);

                EditDrive(args, assignerClient);
            }
        }
    }

    /// <summary>
    /// Lists functions from one factory-backed token, using the shared switch set and the filter
    /// and print steps of DeploymentSettingsServerLayout.
    /// </summary>
    internal sealed class ClientEventArgsServerLayout : DeploymentSettingsServerLayout
    {
        private readonly ComponentProvider.ConfigSerializer<AssignableFunction> clientFactory;

        public ClientEventArgsServerLayout(string name, string description,
            ComponentProvider.ConfigSerializer<AssignableFunction> factory)
        {
            clientFactory = factory;
            Cmd = new TreeNodeSerializer(name, description, new MethodAttribute(Execute),
                ExitPlugin);
        }

        private void Execute(DriveInfo args)
        {
            using (ToolbarToken<AssignableFunction> token = new ToolbarToken<AssignableFunction>(clientFactory))
            {
                CloseFunction(args, token);

                BatchBuildIcon(args, token);
            }
        }
    }

    /// <summary>
    /// Lists controls for one bound handler, or for the handlers a lookup returns for a subscriber
    /// endpoint type, with an extra switch that keeps only bad controls.
    /// </summary>
    internal sealed class BitmapListServerLayout : SolutionDictionaryServerLayout
    {
        private const string SubscriberArgument = "subscriber";
        private const string BadSwitch = "bad";

        /// <summary>
        /// Positional argument; it is offered only when no handler is bound, because a bound
        /// handler already fixes the subscriber.
        /// </summary>
        private static readonly BuilderStack SubscriberOption =
            new XmlFileStream(SubscriberArgument, "Endpoint type of the subscriber (omit to include all subscribers)");

        private static readonly BuilderStack BadOption =
            new ProjectTable('b',
                BadSwitch,
                @"List only controls considered ""bad"" (i.e. NULL/failed TX display data)");

        private readonly ViewEditorServerLayout subscriberLookup;
        private readonly PathLoaderServerLayout boundHandler;

        /// <summary>
        /// The option order is subscriber (if offered), then the base options, then the bad switch.
        /// </summary>
        public BitmapListServerLayout(string name, string description,
            ViewEditorServerLayout lookup = null, PathLoaderServerLayout handler = null)
        {
            subscriberLookup = lookup;
            boundHandler = handler;
            List<BuilderStack> list = new List<BuilderStack>();

            if (boundHandler == null)
            {
                list.Add(SubscriberOption);
            }

            list.AddRange(ShowXmlFile);

            list.Add(BadOption);

            Cmd = new TreeNodeSerializer(name, description, new MethodAttribute(Execute),
                list.ToArray());
        }

        /// <summary>
        /// Applies the base filters first, then adds FilterBad when the bad switch is present.
        /// </summary>
        protected override ToolbarToken<AssignableControl> UpdateDisk(DriveInfo args,
            ToolbarToken<AssignableControl> token)
        {
            base.UpdateDisk(args, token);

            if (args.QuoteReference(BadSwitch))
            {
                token.DisconnectAspect(FilterBad);
            }

            return token;
        }

        /// <summary>
        /// When a handler is bound, the lookup is skipped and a one-entry dictionary is keyed by
        /// that handler's endpoint type; the cast throws if its ConnectionData is not
        /// EndpointConnectionData.
        /// </summary>
        private void Execute(DriveInfo args)
        {
            Dictionary<ComponentType, PathLoaderServerLayout> componentToBoundConnHandler;

            if (boundHandler != null)
            {
                componentToBoundConnHandler = new Dictionary<ComponentType, PathLoaderServerLayout>
                {{((EndpointConnectionData) boundHandler.CleanAddin.ConnectionData).EndpointType, boundHandler}};
            }
            else
            {
                ComponentType[] componentTypes;
                // Only parsing of the subscriber argument is guarded here; an error is printed and
                // the command ends. An absent argument yields a null array rather than an empty
                // one.
                try
                {
                    ComponentType componentType;
                    componentTypes = args.GenerateDockingPane<ComponentType>(SubscriberOption.Name, out componentType) ? new[] { componentType } : null;
                }
                catch (Exception exception)
                {
                    Console.WriteLine(@"Invalid subscriber: {0}", exception.Message);
                    return;
                }

                componentToBoundConnHandler = subscriberLookup(componentTypes);
                // A null or empty lookup result ends the command silently, with no tokens created.
                if (componentToBoundConnHandler == null || componentToBoundConnHandler.Count == 0)
                {
                    return;
                }
            }

            ICollection<PathLoaderServerLayout> collection = componentToBoundConnHandler.Values;
            // ToArray forces every token into existence before filtering, so the finally block can
            // release every token even if UpdateDisk or EditDrive throws.
            ToolbarToken<AssignableControl>[] assignerClients =
                collection.Select(CreateToken)
                    .ToArray();

            try
            {
                // UpdateDisk returns the token it was given, so the filtered array holds the same
                // objects as assignerClients.
                EditDrive(args,
                    assignerClients
                        .Select(addin => UpdateDisk(args, addin))
                        .ToArray());
            }
            finally
            {
                Utils.WindowServiceServerLayout.EnablePane(assignerClients);
            }
        }

        /// <summary>
        /// OfType drops every control that is not a ContextHelperServerLayout, so with the bad
        /// switch only controls of that type whose ClearConnection returns true remain.
        /// </summary>
        private static IEnumerable<AssignableControl> FilterBad(IEnumerable<AssignableControl> controls)
        {
            return
                controls.OfType<ContextHelperServerLayout>()
                    .Where(IsBad);
        }

        /// <summary>
        /// Receives null when the subscriber argument is absent and a one-element array otherwise.
        /// </summary>
        public delegate Dictionary<ComponentType, PathLoaderServerLayout> ViewEditorServerLayout(
            ComponentType[] componentType);

        private static bool IsBad(ContextHelperServerLayout control)
        {
            return control.ClearConnection();
        }

        /// <summary>
        /// Each token is sourced from the handler's UpdateDisk method rather than from a factory.
        /// </summary>
        private static ToolbarToken<AssignableControl> CreateToken(PathLoaderServerLayout handler)
        {
            return new ToolbarToken<AssignableControl>(handler.UpdateDisk);
        }
    }

    /// <summary>
    /// Lists proxy functions for one bound client, or for the clients a lookup returns for a server
    /// location, with extra switches for disconnected and unassigned functions.
    /// </summary>
    internal sealed class EditorServerLayout : DeploymentSettingsServerLayout
    {
        private const string ServerArgument = "remote server";
        private const string DisconnectedSwitch = "disconnected";
        private const string UnassignedSwitch = "unassigned";

        private static readonly BuilderStack ServerOption =
            new XmlFileStream(ServerArgument,
                "Name of the remote server (omit to include all remote servers).");

        private static readonly BuilderStack DisconnectedOption = new ProjectTable('d', DisconnectedSwitch,
            "Show only proxy functions that are disconnected.");

        private static readonly BuilderStack UnassignedOption = new ProjectTable('u', UnassignedSwitch,
            "Show only proxy functions that are unassigned.");

        /// <summary>
        /// Receives null when the server argument is absent and a one-element array otherwise.
        /// </summary>
        public delegate Dictionary<ServerLocation, XmlFileTreeServerLayout> ClientLoaderServerLayout(
            ServerLocation[] locations);

        private readonly ClientLoaderServerLayout clientLookup;
        private readonly XmlFileTreeServerLayout boundClient;

        /// <summary>
        /// The server argument is offered only when no client is bound; the shared function
        /// switches and the disconnected and unassigned switches follow.
        /// </summary>
        public EditorServerLayout(string name, string description,
            ClientLoaderServerLayout lookup = null, XmlFileTreeServerLayout client = null)
        {
            clientLookup = lookup;
            boundClient = client;

            List<BuilderStack> list = new List<BuilderStack>();

            if (client == null)
            {
                list.Add(ServerOption);
            }

            list.AddRange(ExitPlugin);
            list.AddRange(new[] {DisconnectedOption, UnassignedOption});
            Cmd = new TreeNodeSerializer(name, description, new MethodAttribute(Execute),
                list.ToArray());
        }

        /// <summary>
        /// Runs the shared name, regularity, regular and index filters, then registers the
        /// disconnected and unassigned filters after them when their switches are present.
        /// </summary>
        protected override Diagnostics.ToolbarToken<AssignableFunction> CloseFunction(DriveInfo args,
            Diagnostics.ToolbarToken<AssignableFunction> token)
        {
            base.CloseFunction(args, token);

            if (args.QuoteReference(DisconnectedSwitch))
            {
                token.DisconnectAspect(FilterDisconnected);
            }

            if (args.QuoteReference(UnassignedSwitch))
            {
                token.DisconnectAspect(FilterUnassigned);
            }

            return token;
        }

        private void Execute(DriveInfo args)
        {
            Dictionary<ServerLocation, XmlFileTreeServerLayout> clientToEditorUsingClientLocation;

            // With a bound client, the single dictionary entry is keyed by the location that
            // client reports.
            if (boundClient != null)
            {
                clientToEditorUsingClientLocation = new Dictionary<ServerLocation, XmlFileTreeServerLayout>
                {
                    {boundClient.RemoveResource.ServerLocationFromClient, boundClient}
                };
            }
            else
            {
                // Unlike BitmapListServerLayout, this try also covers the lookup call, so an
                // exception thrown by the lookup is printed as an invalid server too.
                try
                {
                    ClientLoaderServerLayout clients = clientLookup;
                    ServerLocation location;
                    ServerLocation[] locations = args.GenerateDockingPane<ServerLocation>(ServerOption.Name, out location) ? new[] {location} : null;
                    clientToEditorUsingClientLocation = clients(locations);
                    // Only null ends the command here; an empty dictionary continues and reaches
                    // BatchBuildIcon with no tokens.
                    if (clientToEditorUsingClientLocation == null) return;
                }
                catch (Exception exception)
                {
                    Console.WriteLine(@"Invalid server: {0}", exception.Message);
                    return;
                }
            }
            ICollection<XmlFileTreeServerLayout> collection = clientToEditorUsingClientLocation.Values;
            // The tokens are materialised before use so the finally block can release every token
            // that was created.
            Diagnostics.ToolbarToken<AssignableFunction>[] assignerClients = collection.Select(CreateToken).ToArray();

            try
            {
                BatchBuildIcon(args, assignerClients.Select(proxy => CloseFunction(args, proxy)).ToArray());
            }
            finally
            {
                Utils.WindowServiceServerLayout.EnablePane(assignerClients);
            }
        }

        /// <summary>
        /// OfType keeps only FileServerLayout instances, so functions of any other type are
        /// excluded whenever this switch is on.
        /// </summary>
        private static IEnumerable<AssignableFunction> FilterDisconnected(IEnumerable<AssignableFunction> functions)
        {
            return functions.OfType<FileServerLayout>().Where(IsDisconnected);
        }

        private static IEnumerable<AssignableFunction> FilterUnassigned(IEnumerable<AssignableFunction> functions)
        {
            return functions.OfType<FileServerLayout>().Where(IsUnassigned);
        }

        private static bool IsDisconnected(FileServerLayout function)
        {
            // A function counts as disconnected when ShowPlugin equals -1 or when CheckToolbar
            // returns true.
            return function.ShowPlugin == -1 || function.CheckToolbar();
        }

        private static bool IsUnassigned(FileServerLayout function)
        {
            // Under this switch a function counts as unassigned when no control holds it (its
            // control count is zero).
            return function.CloseTemplate == 0;
        }

        /// <summary>
        /// Each token is sourced from the client's InsertEditor method.
        /// </summary>
        private static ToolbarToken<AssignableFunction> CreateToken(XmlFileTreeServerLayout client)
        {
            return new ToolbarToken<AssignableFunction>(client.InsertEditor);
        }
    }
}
