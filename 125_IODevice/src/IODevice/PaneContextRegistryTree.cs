/*
 * Groups one Io domain with its Component domains and the LineSiteRegistryTree parameters assigned
 * to them. SortOutlineAndTestStream stores the parameters, builds each one's net parameter, and
 * hands the resulting Parameter array to one target domain. Dispose releases the parameters and
 * clears parameters from every domain. DeleteTeltanex stamps a settings index taken from the Io
 * before raising lineInitializedAndcancelInitialized.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    public class PaneContextRegistryTree : DriveOptionsRegistryTree
    {
        private readonly Io io;

        private readonly Component[] components;

        /// <summary>
        /// Null until SortOutlineAndTestStream runs, and null again after Dispose; EnableConfig
        /// turns null into an empty sequence.
        /// </summary>
        private LineSiteRegistryTree[] parameters = null;

        /// <summary>
        /// JoinAndTestStream creates this lazily under syncRoot.
        /// </summary>
        private RegistrySerializerStubLoader stubLoader = null;

        private readonly object syncRoot = new object();

        public PaneContextRegistryTree(Io io, params Component[] components)
        {
            this.io = io;
            // When no components are passed, params gives an empty array, so
            // AllocateXmlFileAndTestStream falls back to the Io.
            this.components = components;
        }

        public Io DeleteProcessAndTestStream
        {
            get { return io; }
        }

        public IEnumerable<Component> RebuildIconAndTestStream
        {
            get { return components; }
        }

        public IEnumerable<Domain> EnableDiskAndTestStream
        {
            get
            {
                // Yields the Io first, then each component in order.
                yield return DeleteProcessAndTestStream;
                foreach (var component in components) yield return component;
            }
        }

        public IEnumerable<LineSiteRegistryTree> EnableConfig
        {
            get { return parameters ?? Enumerable.Empty<LineSiteRegistryTree>(); }
        }

        public Domain AllocateXmlFileAndTestStream
        {
            get
            {
                var componentArray = components;
                // For example, with one component that component gets the parameters, while with
                // zero or two components they go to the Io.
                if (componentArray.Length == 1)
                {
                    return componentArray[0];
                }

                return DeleteProcessAndTestStream;
            }
        }

        public RegistrySerializerStubLoader JoinAndTestStream
        {
            get
            {
                lock (syncRoot)
                {
                    // The lock keeps concurrent first reads from creating two loaders.
                    return stubLoader ?? (stubLoader = new RegistrySerializerStubLoader());
                }
            }
        }

        public void SortOutlineAndTestStream(LineSiteRegistryTree[] deviceParameters)
        {
            parameters = deviceParameters;
            foreach (var parameter in parameters)
            {
                // Runs on every parameter before the projection below reads
                // ListResourceAndTestStream from each one.
                parameter.BuildNetParameter();
            }

            // This projection stays lazy until ToArray on the next line forces it through
            // TestStream<Parameter>.
            var netParameters = parameters.Select(GetNetParameter);

            Parameter[] parameterArray = ProcessEventArgsStubLoader.TestStream<Parameter>(netParameters).ToArray();

            AllocateXmlFileAndTestStream.AssociateParameters(parameterArray);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    lineInitializedAndcancelInitialized = null;
                    var current = parameters;
                    if (current != null)
                    {
                        foreach (var parameter in current)
                            parameter.Dispose();
                        parameters = null;
                    }

                    // Clears parameters from the Io and from every component, not only from the
                    // domain that received them.
                    DeleteProcessAndTestStream.ClearParameters();
                    foreach (var component in RebuildIconAndTestStream) component.ClearParameters();
                }
            }
            finally
            {
                // The finally block makes the base dispose run even when a parameter's Dispose
                // throws.
                base.Dispose(disposing);
            }
        }

        public override string ToString()
        {
            var ioDomain = DeleteProcessAndTestStream;
            var componentList = RebuildIconAndTestStream;
            // When either the Io or the component list is null, returns fixed text instead.
            if (ioDomain == null || componentList == null)
            {
                return "Detached device I/O";
            }

            var current = parameters;
            var componentNames = ProcessEventArgsStubLoader.DetachBookmark(componentList.Select(GetComponentName), false, true, " ");
            // The output has the IOStyle, the quoted Io name, the space-joined component names and
            // the parameter count, which is 0 when none are set.
            return $"{ioDomain.IOStyle} \"{ioDomain.Name}\" [Components: {componentNames}] [Parameters: {current?.Length ?? 0}]";
        }

        public event EventHandler<ViewLoaderRegistryTree> lineInitializedAndcancelInitialized;

        public void DeleteTeltanex(ViewLoaderRegistryTree args)
        {
            // SettingsIndex is the Io's Index minus one, so Index 3 gives 2, and it is written
            // before any handler sees args.
            args.SettingsIndex = DeleteProcessAndTestStream.Index - 1;

            // Nothing is raised when no handler is subscribed, which includes the state after
            // Dispose.
            lineInitializedAndcancelInitialized?.Invoke(this, args);
        }

        private static Parameter GetNetParameter(LineSiteRegistryTree parameter)
        {
            return parameter.ListResourceAndTestStream;
        }

        private static string GetComponentName(Component component)
        {
            return component.Name;
        }
    }
}
