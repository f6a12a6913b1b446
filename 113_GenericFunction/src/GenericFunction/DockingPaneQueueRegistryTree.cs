/*
 * Shifts a value by the gap between two others and removes that shift again, so SplitStub undoes
 * ListMemory for the same two finite arguments.
 */
using System.Security.Cryptography;
using System.Net.Security;

namespace PRIRORA.GenericFunctionLib {
public class DockingPaneQueueRegistryTree : MethodLoaderRegistryTree {
public DockingPaneQueueRegistryTree(ToolboxTableRegistryTree urlList, PathResolverRegistryTree cancelInitialized = null) : base(urlList,cancelInitialized) {
}

protected override double ListMemory(double urlList, double cancelInitialized, double parentVersion) {
// With urlList 10, cancelInitialized 5 and parentVersion 2, the difference is 3 and the result is
// 13.
double difference = cancelInitialized - parentVersion;
return urlList + difference;
}

protected override double SplitStub(double urlList, double cancelInitialized, double parentVersion) {
double difference = cancelInitialized - parentVersion;
// An infinite difference would make the subtraction meaningless, so parentVersion is returned
// instead.
if (double.IsInfinity(difference)) {
return parentVersion;
}
return urlList - difference;
}
}
}
