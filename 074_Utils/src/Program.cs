/*
 * Holds four immutable two-value holder classes, a settings file store, three abstract stubs and a
 * thread-safe counter. Each generic holder keeps two readonly values, exposes them through
 * read-only properties, and compares, hashes and prints by both values. GroupServiceConditionInfo
 * reads and writes GlobalSettings as XML, either at one fixed path under
 * SystemFilePaths.ConfigFileDir or at a separate backup path, and turns errors into console
 * messages with null or false results. The abstract classes implement IAccessesService,
 * IDeepCloneable and IComposesSequencedFilePaths with members that all throw
 * NotSupportedException, and QueueCollectionConditionInfo hands out increasing numbers under a
 * lock.
 */
namespace PRIRORA.UtilsLib
{

/// <summary>
/// Immutable pair whose isValid and sequenceNumbers properties return the two constructor arguments
/// unchanged; two instances are equal when both values are equal under their default comparers.
/// </summary>
internal sealed class DomainEditorConditionInfo<T0, T1>
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly T0 activeManager;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly T1 wrapperSet;

	[System.Diagnostics.DebuggerHidden()]
	public DomainEditorConditionInfo(T0 activeManager, T1 wrapperSet)
	{
		// No argument is checked, so null values are stored and later compared, hashed and printed
		// as null.
		this.activeManager = activeManager;
		this.wrapperSet = wrapperSet;
	}

	public T0 isValid
	{
		get
		{
			return activeManager;
		}
	}

	public T1 sequenceNumbers {
		get
		{
			return wrapperSet;
		}
	}

	[System.Diagnostics.DebuggerHidden()]
	public override bool Equals(object value)
	{
		// The as cast gives null for a null argument or any other type, including this class with
		// different type arguments, so all of those compare unequal.
		DomainEditorConditionInfo<T0, T1> e = value as DomainEditorConditionInfo<T0, T1>;
		return e != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(activeManager, e.activeManager) &&
				System.Collections.Generic.EqualityComparer<T1>.Default.Equals(wrapperSet, e.wrapperSet);
	}

	[System.Diagnostics.DebuggerHidden()]
	public override int GetHashCode()
	{
		// Starts from a fixed seed, adds the first value's hash, multiplies by the same factor and
		// then adds the second value's hash, so the two positions weigh differently;
		// EqualityComparer.Default gives 0 for a null value.
		return (unchecked(-1808299115 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(activeManager))
				* -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(wrapperSet);
	}

	[System.Diagnostics.DebuggerHidden()]
	public override string ToString()
	{
		// Doubled braces print as literal braces, and a null value reaches string.Format as null
		// and prints as empty, so isValid null and sequenceNumbers 3 give "{ isValid = ,
		// sequenceNumbers = 3 }".
		return string.Format((System.IFormatProvider) null, "{{ isValid = {0}, sequenceNumbers = {1} }}", new
		object[] { activeManager?.ToString(), wrapperSet?.ToString() });
	}
}

/// <summary>
/// Same pair pattern as DomainEditorConditionInfo, with sequenceNumber and rotatedFileStatus as the
/// property names and its own hash seed.
/// </summary>
internal sealed class BuilderSiteConditionInfo<T0, T1>
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly T0 activeManager;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly T1 wrapperSet;

	[System.Diagnostics.DebuggerHidden()]
	public BuilderSiteConditionInfo(T0 activeManager, T1 wrapperSet)
	{
		this.activeManager = activeManager;
		this.wrapperSet = wrapperSet;
	}

	public T0 sequenceNumber
	{
		get
		{
			return activeManager;
		}
	}

	public T1 rotatedFileStatus
	{
		get
		{
			return wrapperSet;
		}
	}

	[System.Diagnostics.DebuggerHidden()]
	public override bool Equals(object value)
	{
		BuilderSiteConditionInfo<T0, T1> e = value as BuilderSiteConditionInfo<T0, T1>;
		return e != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(activeManager, e.activeManager) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(wrapperSet, e.wrapperSet);
	}

	[System.Diagnostics.DebuggerHidden()]
	public override int GetHashCode()
	{
		return (unchecked(-1276723147 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(activeManager)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(wrapperSet);
	}

	[System.Diagnostics.DebuggerHidden()]
	public override string ToString()
	{
		// Null values print as empty text, the same as in the other holders.
		return string.Format((System.IFormatProvider) null, "{{ sequenceNumber = {0}, rotatedFileStatus = {1} }}", new
		object[] { activeManager?.ToString(), wrapperSet?.ToString() });
	}
}

/// <summary>
/// Same pair pattern again, exposing the two values as readEvent and fs.
/// </summary>
internal sealed class ToolboxListConditionInfo<T0, T1>
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly T0 activeManager;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly T1 wrapperSet;

	[System.Diagnostics.DebuggerHidden()]
	public ToolboxListConditionInfo(T0 activeManager, T1 wrapperSet)
	{
		this.activeManager = activeManager;
		this.wrapperSet = wrapperSet;
	}

	public T0 readEvent
	{
		get
		{
			return activeManager;
		}
	}

	public T1 fs
	{
		get
		{
			return wrapperSet;
		}
	}

	[System.Diagnostics.DebuggerHidden()]
	public override bool Equals(object value)
	{
		ToolboxListConditionInfo<T0, T1> e = value as ToolboxListConditionInfo<T0, T1>;
		return e != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(activeManager, e.activeManager) &&
				System.Collections.Generic.EqualityComparer<T1>.Default.Equals(wrapperSet, e.wrapperSet);
	}

	[System.Diagnostics.DebuggerHidden()]
	public override int GetHashCode()
	{
		return (unchecked(149072677 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(activeManager)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(wrapperSet);
	}

	[System.Diagnostics.DebuggerHidden()]
	public override string ToString()
	{
		return string.Format((System.IFormatProvider) null, "{{ readEvent = {0}, fs = {1} }}", new object[] { activeManager?.ToString(), wrapperSet?.ToString() });
	}
}

/// <summary>
/// Same pair pattern, exposing the two values as id and attribute.
/// </summary>
internal sealed class PartitionLayoutConditionInfo<T0, T1>
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly T0 activeManager;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly T1 wrapperSet;

	[System.Diagnostics.DebuggerHidden()]
	public PartitionLayoutConditionInfo(T0 activeManager, T1 wrapperSet)
	{
		this.activeManager = activeManager;
		this.wrapperSet = wrapperSet;
	}

	public T0 id
	{
		get
		{
			return activeManager;
		}
	}

	public T1 attribute
	{
		get
		{
			return wrapperSet;
		}
	}

	[System.Diagnostics.DebuggerHidden()]
	public override bool Equals(object value)
	{
		PartitionLayoutConditionInfo<T0, T1> e = value as PartitionLayoutConditionInfo<T0, T1>;
		return e != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(activeManager, e.activeManager) &&
				System.Collections.Generic.EqualityComparer<T1>.Default.Equals(wrapperSet, e.wrapperSet);
	}

	[System.Diagnostics.DebuggerHidden()]
	public override int GetHashCode()
	{
		return (unchecked(1634494673 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(activeManager)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(wrapperSet);
	}

	[System.Diagnostics.DebuggerHidden()]
	public override string ToString()
	{
		return string.Format((System.IFormatProvider) null, "{{ id = {0}, attribute = {1} }}", new object[] { activeManager?.ToString(), wrapperSet?.ToString() });
	}
}

/// <summary>
/// Loads and saves GlobalSettings through the XmlSerializer helpers of FileSerializableObject;
/// callers get null or false instead of an exception when reading or writing fails.
/// </summary>
internal static class GroupServiceConditionInfo
{
	private const string activeManager = "ProcessUtil";
	private static readonly string wrapperSet;

	static GroupServiceConditionInfo()
	{
		// Set once in the static constructor, so the standard path stays fixed after the class is
		// first used.
		wrapperSet = System.IO.Path.Combine(PRIRORA.UtilsLib.SystemFilePaths.ConfigFileDir, "ProcessUtil.cfg");
	}

	public static string ReplaceControl
	{
		get
		{
			return wrapperSet;
		}
	}

	public static PRIRORA.UtilsLib.GlobalSettings LoadCondition()
	{
		try
		{
			// A missing file is not treated as an error: the read is skipped and the method
			// returns null, the same result a failed read gives.
			if (System.IO.File.Exists(wrapperSet))
			{
				return PRIRORA.UtilsLib.FileSerializableObject<PRIRORA.UtilsLib.GlobalSettings>.DeserializeViaXmlSerializer(wrapperSet);
			}
		}
		catch (System.Exception i)
		{
			// Any read or deserialization exception is written to the console and swallowed, so
			// callers can't tell a missing file from a corrupt one.
			System.Console.WriteLine("Error: failed reading ProcessUtil development settings from file:\n{0}", (object) i);
		}
		return null;
	}

	public static bool FormatLine(PRIRORA.UtilsLib.GlobalSettings activeManager)
	{
		// Writes to the standard path; the result is false when serialization throws.
		return NavigateLine(activeManager, wrapperSet);
	}

	public static bool CheckMenu(PRIRORA.UtilsLib.GlobalSettings activeManager, string wrapperSet)
	{
		// Both paths are made absolute before the comparison, so a relative spelling of the
		// standard path is rejected too; case counts on Unix and is ignored on other platforms.
		if (string.Equals(System.IO.Path.GetFullPath(wrapperSet), System.IO.Path.GetFullPath(GroupServiceConditionInfo.wrapperSet), System.Environment.OSVersion.Platform == System.PlatformID.Unix ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase))
		{
			// This exception is thrown before any write and is not caught here, unlike
			// serialization errors.
			throw new System.ArgumentException("Specified backup file path is equivalent to the standard file path", "filePath");
		}
		return NavigateLine(activeManager, wrapperSet);
	}

	private static bool NavigateLine(PRIRORA.UtilsLib.GlobalSettings activeManager, string wrapperSet)
	{
		try
		{
			// Shared by the standard and backup writes; whatever the serializer throws is caught
			// below, logged with the target path, and reported as false.
			PRIRORA.UtilsLib.FileSerializableObject<PRIRORA.UtilsLib.GlobalSettings>.SerializeViaXmlSerializer(activeManager, wrapperSet);
			return true;
		}
		catch (System.Exception i)
		{
			System.Console.WriteLine("Error: encountered exception writing global settings to {0}:\n{1}", (object) wrapperSet, (object) i);
		}
		return false;
	}
}

/// <summary>
/// Base whose explicit IAccessesService members both throw NotSupportedException, so they are
/// reachable only through the interface and every such call fails.
/// </summary>
internal abstract class ReferenceDictionaryConditionInfo<activeManager> : PRIRORA.UtilsLib.IAccessesService<activeManager>
	where activeManager : class {
	protected ReferenceDictionaryConditionInfo() {
	}

	bool PRIRORA.UtilsLib.IAccessesService<activeManager>.AccessService(System.Action<activeManager> e) {
		throw new System.NotSupportedException();
	}

	T0 PRIRORA.UtilsLib.IAccessesService<activeManager>.AccessService<T0>(System.Func<activeManager, T0> e) {
		throw new System.NotSupportedException();
	}
}

/// <summary>
/// DeepClone always throws NotSupportedException, so nothing derived from this class can be cloned
/// through IDeepCloneable unless it hides or replaces that member.
/// </summary>
internal abstract class QueueSettingsConditionInfo : PRIRORA.UtilsLib.IDeepCloneable {
	protected QueueSettingsConditionInfo() {
	}

	public object DeepClone() {
		throw new System.NotSupportedException();
	}
}

/// <summary>
/// Both explicit IComposesSequencedFilePaths members throw NotSupportedException, whether reading
/// InitialSequenceNumbers or composing a path.
/// </summary>
internal abstract class ToolboxScopeConditionInfo : PRIRORA.UtilsLib.FileRotate.IComposesSequencedFilePaths {
	protected ToolboxScopeConditionInfo() {
	}

	System.Collections.Generic.IEnumerable<ulong> PRIRORA.UtilsLib.FileRotate.IComposesSequencedFilePaths.InitialSequenceNumbers {
		get {
			throw new System.NotSupportedException();
		}
	}

	string PRIRORA.UtilsLib.FileRotate.IComposesSequencedFilePaths.ComposeFilePath(ulong activeManager) {
		throw new System.NotSupportedException();
	}
}

internal sealed class QueueCollectionConditionInfo {
	/// <summary>
	/// Next number to hand out; it starts at 1.
	/// </summary>
	private uint activeManager = 1;
	/// <summary>
	/// Private lock object, so no code outside the class can take this lock.
	/// </summary>
	private readonly object wrapperSet = new object();

	public QueueCollectionConditionInfo() {
	}

	/// <summary>
	/// Each read returns the current number and advances it by one inside the lock, so a first read
	/// gives 1 and a second gives 2, and two threads can't receive the same number from one step.
	/// </summary>
	public uint ReplaceControl {
		get {
			uint s;
			lock (wrapperSet) {
				QueueCollectionConditionInfo t = this;
				s = activeManager;
				t.activeManager = s + 1;
				s = s;
			}
			return s;
		}
	}
}

}
