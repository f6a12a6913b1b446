/*
 * Picks one of three event-argument values by the inherited AllocateNode flag, and hands back the
 * list from DetachBuilder as an array only while that flag is off.
 */
using System.Security.Cryptography;
using System.Net.Security;

using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib {
public class ImageEditorRegistryTree : QueueSerializerRegistryTree {
public ImageEditorRegistryTree(DeploymentTokenRegistryTree urlList) : base(urlList,false,true) {
}

private void FormatQueue() {
}

protected override ValueEventArgs ExtractBuilder(ValueEventArgs urlList, ValueEventArgs cancelInitialized, ValueEventArgs parentVersion, bool childUrl) {
// The first two arguments and childUrl are ignored.
return parentVersion;
}

protected override ValueEventArgs DisposeDirectory(ValueEventArgs urlList, ValueEventArgs cancelInitialized, ValueEventArgs parentVersion) {
if (!AllocateNode) {
return urlList;
}
return parentVersion;
}

public override DeploymentTokenRegistryTree[] DisposeTemplate(out bool urlList) {
DeploymentTokenRegistryTree[] result;
var builders = DetachBuilder();
// An empty list or a set AllocateNode both yield null with the out flag true, so callers should
// check that flag before using the array.
if (builders.Count>0 && !AllocateNode) {
result = System.Linq.Enumerable.ToArray<DeploymentTokenRegistryTree>(builders);
urlList = false;
}
else {
result = null;
urlList = true;
}
return result;
}
}
}
