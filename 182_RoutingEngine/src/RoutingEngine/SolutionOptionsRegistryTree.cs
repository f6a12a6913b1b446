/*
 * Every Result-returning method takes a PaneSetRegistryTree direction first, followed by a pair
 * drawn from InternalStream, TeltanexTypeRegistryTree, WindowSetRegistryTree and
 * ConditionListRegistryTree; LoadWindow separately exposes Signals.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    public interface SolutionOptionsRegistryTree
    {
        Signals LoadWindow { get; }
        bool SupportsInternalStreams { get; }
        /// <summary>
        /// Only this method takes an InternalStream, while the others use sources, windows or
        /// conditions.
        /// </summary>
        Result QuoteSymbol(PaneSetRegistryTree direction, InternalStream stream);
        Result RebuildImage(PaneSetRegistryTree direction, TeltanexTypeRegistryTree source, ConditionListRegistryTree condition);
        Result ResolveDockingPane(PaneSetRegistryTree direction, WindowSetRegistryTree window, ConditionListRegistryTree condition);
        Result CheckMenuItem(PaneSetRegistryTree direction, TeltanexTypeRegistryTree source, WindowSetRegistryTree window);
        /// <summary>
        /// Unlike the other methods, takes two windows and neither a source nor a condition.
        /// </summary>
        Result HideMethod(PaneSetRegistryTree direction, WindowSetRegistryTree first, WindowSetRegistryTree second);
    }
}
