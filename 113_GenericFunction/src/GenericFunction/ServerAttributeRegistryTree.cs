/*
 * Scales a value by the ratio of two others and divides that ratio out again, so SplitStub undoes
 * ListMemory for the same arguments.
 */
using System.Security.Cryptography;
using System.Net.Security;

namespace PRIRORA.GenericFunctionLib {
public class ServerAttributeRegistryTree : MethodLoaderRegistryTree {
public ServerAttributeRegistryTree(ToolboxTableRegistryTree urlList, PathResolverRegistryTree cancelInitialized = null) : base(urlList,cancelInitialized) {
}

private void FormatQueue() {
}

protected override double ListMemory(double urlList, double cancelInitialized, double parentVersion) {
// A zero parentVersion gives an infinite or NaN ratio under double division rather than an
// exception.
double ratio = cancelInitialized / parentVersion;
return urlList * ratio;
}

protected override double SplitStub(double urlList, double cancelInitialized, double parentVersion) {
double ratio = cancelInitialized / parentVersion;
// With urlList 12, cancelInitialized 4 and parentVersion 2, the ratio is 2 and the result is 6.
return urlList / ratio;
}
}
}
