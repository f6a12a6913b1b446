/*
 * Defines a generic immutable pair with value equality and several small option types. The pair
 * holds two values fixed at construction and compares and hashes them with the default equality
 * comparers. Two abstract bases implement the scope-loading and progress-handling interfaces with
 * fixed bodies. A struct carries an update flag, a percentage and a message that can only be set
 * through its constructor. An abstract updater base forwards its cache to the base class and
 * rejects reads of its component type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Versioning;
namespace UIFramework.Assigner {

/// <summary>
/// Two instances are equal only when both values match under the default comparers, so a pair can
/// serve as a dictionary or set key.
/// </summary>
internal sealed class DeploymentListPartitionOptions<T0, T1> {
[DebuggerBrowsable(DebuggerBrowsableState.Never)]private readonly T0 vmField;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]private readonly T1 nField;
[DebuggerHidden]public DeploymentListPartitionOptions(T0 activeSession, T1 parentLock) {
this.vmField = activeSession;
this.nField = parentLock;
}
public T0 vm {
get {
return this.vmField;
}
}
public T1 n {
get {
return this.nField;
}
}
/// <summary>
/// Returns false for null or any other type, including pairs with different type arguments, and
/// checks n only after vm matches.
/// </summary>
[DebuggerHidden]public override bool Equals(object value) {
DeploymentListPartitionOptions<T0, T1> e;
if ((e = value as DeploymentListPartitionOptions<T0, T1>) != null) {
EqualityComparer<T0> vmComparer = EqualityComparer<T0>.Default;
T0 vmValue = vmField;
if ((vmComparer.Equals(vmValue, e.vmField))) {
EqualityComparer<T1> nComparer = EqualityComparer<T1>.Default;
T1 nValue = nField;
T1 otherNValue = e.nField;
return nComparer.Equals(nValue, otherNValue);
}
return false;
}
return false;
}
/// <summary>
/// Multiply-and-add makes the hash order-sensitive, so swapping the two values usually changes it,
/// while equal pairs always hash alike; overflow wraps under the default unchecked context.
/// </summary>
[DebuggerHidden]public override int GetHashCode() {
int hash = 1812331539;
EqualityComparer<T0> vmComparer = EqualityComparer<T0>.Default;
T0 vmValue = vmField;
hash = hash * -1521134295 + vmComparer.GetHashCode(vmValue);
EqualityComparer<T1> nComparer = EqualityComparer<T1>.Default;
T1 nValue = nField;
hash = hash * -1521134295 + nComparer.GetHashCode(nValue);
return hash;
}
[DebuggerHidden]public override string ToString() {
// A null value prints as empty text because string concatenation treats null as empty.
return ("{ vm = " + vmField + ", n = " + nField + " }");
}
}

internal abstract class BitmapCollectionPartitionOptions : ILoadsInAssignerScope {
protected BitmapCollectionPartitionOptions() {
}
/// <summary>
/// Does nothing with the scope and, being non-virtual, cannot be overridden by derived classes.
/// </summary>
public void LoadInScope(AssignerScope assignerScope) {
}
}

internal abstract class EmulatorTablePartitionOptions : IHandlesProgress {
protected EmulatorTablePartitionOptions() {
}
/// <summary>
/// Every call throws NotSupportedException.
/// </summary>
public void HandleProgress(ProgressPopupValueEventArgs progressArgs) {
throw new NotSupportedException();
}
}

internal struct OptionsSettingsPartitionOptions {

private bool updateInProgress; 

public bool UpdateInProgress {
get {
return this.updateInProgress;
}
private set {
this.updateInProgress = value;
}
}

private int progressPercentage; 
public int ProgressPercentage {
get {
return this.progressPercentage;
}
private set {
this.progressPercentage = value;
}
}

private string message; 

public string Message {
get {
return this.message;
}
private set {
this.message = value;
}
}
public OptionsSettingsPartitionOptions(bool activeSession, int parentLock, string optionsCache) {
// Assigning a default instance first fully initializes the struct, which the constructor needs
// before it may call the property setters.
this = new OptionsSettingsPartitionOptions();
this.UpdateInProgress = activeSession;
this.ProgressPercentage = parentLock;
this.Message = optionsCache;
}
}

internal abstract class StoreSettingsPartitionOptions : Updater {
protected StoreSettingsPartitionOptions(VersionDataCache activeSession) : base(activeSession) {
}
public override Type VersionedComponentType {
get {
// Every read throws unless a derived class overrides this property again.
throw new NotSupportedException();
}
}
}
}
