/*
 * Declares named byte constants in one internal class. The values are set one by one and leave
 * gaps, so a new entry needs its own explicit value.
 */
namespace KvmCard
{
    internal class FunctionManagerServerLayout
    {
        public const byte BackgroundProperty = 1, EntityProperty = 2, ElementProperty = 3, FirstProperty = 4, SecondProperty = 5, SizeProperty = 6, SummarySymbol = 10, SeguePosition = 11, HistoryLength = 12, VertexAlpha = 13, DebugPoint = 14, BatchSize = 15, ComponentInterval = 16, LineHeight = 17, IndicesDirty = 18, SolutionProperty = 19, BaseObject = 20, PreventFilter = 27, FilterReference = 28, ComputeSample = 29, MergePoint = 30, SurfaceSegment = 31, ConditionSurface = 69, UpdateObject = 70;
    }
}
