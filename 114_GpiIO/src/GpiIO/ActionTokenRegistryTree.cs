/*
 * Forwards raise and lower requests on device streams to an imported ComponentRegistryTree
 * controller, and answers every other route kind with PathDisabled. Raise goes to the controller's
 * RebuildImage and Lower goes to its ResolveDockingPane. Each call passes the Source and
 * Destination of the DeviceStreamRegistryTree values it is given.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.GpiIO
{
    /// <summary>
    /// With the Shared policy the composition container gives one instance to every importer,
    /// whether it imports by the SolutionOptionsRegistryTree contract or by this concrete type.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(SolutionOptionsRegistryTree))]
    [Export]
    public class ActionTokenRegistryTree : SolutionOptionsRegistryTree
    {
        private readonly ComponentRegistryTree controller;

        /// <summary>
        /// The constructor is private, so only the container can build this class through the
        /// ImportingConstructor, and it supplies the controller.
        /// </summary>
        [ImportingConstructor]
        private ActionTokenRegistryTree(ComponentRegistryTree controller)
        {
            this.controller = controller;
        }

        /// <summary>
        ///     Gets the log source
        /// </summary>
        protected SeverityTraceSource ExtractBuilder
        {
            get { return Logging.Source; }
        }

        public Signals LoadWindow
        {
            get { return Signals.Attributes; }
        }

        public bool SupportsInternalStreams
        {
            get { return true; }
        }

        /// <summary>
        /// The stream must be a DeviceStreamRegistryTree; any other stream type makes the cast
        /// throw InvalidCastException before the controller is reached.
        /// </summary>
        Result SolutionOptionsRegistryTree.QuoteSymbol(PaneSetRegistryTree action,
            PRIRORA.RoutingEngine.Streams.InternalStream stream)
        {
            switch (action)
            {
                case PaneSetRegistryTree.Raise:
                    return controller.RebuildImage(((DeviceStreamRegistryTree) stream).Source,
                        ((DeviceStreamRegistryTree) stream).Destination);
                case PaneSetRegistryTree.Lower:
                    return controller.ResolveDockingPane(((DeviceStreamRegistryTree) stream).Source,
                        ((DeviceStreamRegistryTree) stream).Destination);
            }
            // Only Raise and Lower are handled here; any other action value ends up at this throw.
            throw new ArgumentOutOfRangeException("action");
        }

        /// <summary>
        /// Uses the same action mapping as the stream overload, but casts source and destination
        /// separately and takes Source from the first and Destination from the second.
        /// </summary>
        Result SolutionOptionsRegistryTree.RebuildImage(PaneSetRegistryTree action, TeltanexTypeRegistryTree source,
            ConditionListRegistryTree destination)
        {
            switch (action)
            {
                case PaneSetRegistryTree.Raise:
                    return controller.RebuildImage(((DeviceStreamRegistryTree) source).Source,
                        ((DeviceStreamRegistryTree) destination).Destination);
                case PaneSetRegistryTree.Lower:
                    return controller.ResolveDockingPane(((DeviceStreamRegistryTree) source).Source,
                        ((DeviceStreamRegistryTree) destination).Destination);
            }
            throw new ArgumentOutOfRangeException("action");
        }

        /// <summary>
        /// This route kind and the two below are not forwarded; they return PathDisabled without
        /// touching the controller.
        /// </summary>
        Result SolutionOptionsRegistryTree.ResolveDockingPane(PaneSetRegistryTree action, WindowSetRegistryTree source,
            ConditionListRegistryTree destination)
        {
            return Result.PathDisabled;
        }

        Result SolutionOptionsRegistryTree.CheckMenuItem(PaneSetRegistryTree action,
            TeltanexTypeRegistryTree source, WindowSetRegistryTree destination)
        {
            return Result.PathDisabled;
        }
 
        Result SolutionOptionsRegistryTree.HideMethod(PaneSetRegistryTree action,
            WindowSetRegistryTree source, WindowSetRegistryTree destination)
        {
            return Result.PathDisabled;
        }
    }
}
