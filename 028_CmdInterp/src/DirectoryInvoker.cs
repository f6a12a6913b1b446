/*
 * Two immutable generic holders: one pairs a header with value strings, the other adds a width.
 * Each stores its constructor arguments in readonly fields and returns them unchanged through
 * get-only properties. Each also gives value equality, a hash built from every field, and a
 * brace-wrapped text form. Debugger attributes hide the backing fields and make the debugger step
 * over these members.
 */
using System.Diagnostics;

namespace PRIRORA.CmdInterp
{
  /// <summary>
  /// 表示由标头和值字符串组成的不可变对象。
  /// </summary>
  /// <typeparam name="T0">标头的类型。</typeparam>
  /// <typeparam name="T1">值字符串的类型。</typeparam>
  internal sealed class ProjectInvoker<T0, T1> {
    /// <summary>
    /// 标头。
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 currentCategory;
    
    /// <summary>
    /// 值字符串。
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 generatorHeader;
    
    /// <summary>
    /// 实例化 CmdInterp.ProjectInvoker{T0,T1}。
    /// </summary>
    /// <param name="currentCategory">标头。</param>
    /// <param name="generatorHeader">值字符串。</param>
    [DebuggerHidden]
    public ProjectInvoker(T0 currentCategory, T1 generatorHeader) {
      // The fields are readonly, so the values set here can't change after construction; this is
      // what keeps Equals and GetHashCode stable while an instance sits in a hash set or
      // dictionary key.
      this.currentCategory = currentCategory;
      this.generatorHeader = generatorHeader;
    }
    /// <summary>
    /// 获取current header.
    /// </summary>
    /// <returns>返回current header.</returns>
    public T0 header {
      // Returns the first constructor argument as stored, with no copy or conversion.
      get {
        return this.currentCategory;
      }
    }
    /// <summary>
    /// 获取current值字符串.
    /// </summary>
    /// <returns>返回current值字符串.</returns>
    public T1 valueStrings {
      get {
        return this.generatorHeader;
      }
    }
    
    /// <summary>
    /// Equality is by value: two instances match only when both fields match under the default
    /// comparer for their types.
    /// </summary>
    [DebuggerHidden]
    public override bool Equals(object value) {
      // The `as` cast gives null for a null argument or any other type, including a holder with
      // different type arguments, so those cases compare unequal.
      ProjectInvoker<T0, T1> f = value as ProjectInvoker<T0, T1>;
      // The default comparer accepts null field values, so two holders whose header and value
      // strings are both null are equal.
      return f != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.currentCategory, f.currentCategory) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.generatorHeader, f.generatorHeader);
    }
    
    /// <summary>
    /// The hash must agree with Equals, so it mixes in the same two fields and nothing else.
    /// </summary>
    [DebuggerHidden]
    public override int GetHashCode() {
      // The seed is multiplied by -1521134295, the header's hash is added, and the sum is
      // multiplied again before the value strings' hash is added; `unchecked` lets the constant
      // product wrap instead of failing to compile.
      return (unchecked(1713651506 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.currentCategory)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.generatorHeader);
    }
    
    /// <summary>
    /// 获取当前实例的字符串形式。
    /// </summary>
    /// <returns>返回当前实例的字符串形式。</returns>
    [DebuggerHidden]
    public override string ToString() {
      // The doubled braces print literal braces; with header "Name" and value strings "x" the
      // result is "{ header = Name, valueStrings = x }", formatted with the current culture
      // because the provider is null.
      return string.Format(null, "{{ header = {0}, valueStrings = {1} }}", new object[]{
        this.currentCategory,
        this.generatorHeader});
    }
  }
  
  /// <summary>
  /// 表示由标头、值字符串和宽度组成的不可变对象。
  /// </summary>
  /// <typeparam name="T0">标头的类型。</typeparam>
  /// <typeparam name="T1">值字符串的类型。</typeparam>
  /// <typeparam name="T2">宽度的类型。</typeparam>
  internal sealed class AddinStack<T0, T1, T2> {
    /// <summary>
    /// 标头。
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 currentCategory;
    
    /// <summary>
    /// 值字符串。
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 generatorHeader;
    
    /// <summary>
    /// 宽度。
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T2 filterInitialized;
    
    /// <summary>
    /// 实例化 CmdInterp.AddinStack{T0,T1,T2}。
    /// </summary>
    /// <param name="currentCategory">标头。</param>
    /// <param name="generatorHeader">值字符串。</param>
    /// <param name="filterInitialized">宽度。</param>
    [DebuggerHidden]
    public AddinStack(T0 currentCategory, T1 generatorHeader, T2 filterInitialized) {
      // As in the two-field holder, these readonly assignments fix all three values for the
      // instance's lifetime.
      this.currentCategory = currentCategory;
      this.generatorHeader = generatorHeader;
      this.filterInitialized = filterInitialized;
    }
    /// <summary>
    /// 获取current header.
    /// </summary>
    /// <returns>返回current header.</returns>
    public T0 header {
      get {
        return this.currentCategory;
      }
    }
    /// <summary>
    /// 获取current值字符串.
    /// </summary>
    /// <returns>返回current值字符串.</returns>
    public T1 valueStrings {
      get {
        return this.generatorHeader;
      }
    }
    /// <summary>
    /// 获取current宽度.
    /// </summary>
    /// <returns>返回current宽度.</returns>
    public T2 width {
      // Returns the third constructor argument unchanged.
      get {
        return this.filterInitialized;
      }
    }
    
    /// <summary>
    /// Matches only another holder with the same three type arguments whose header, value strings
    /// and width are all equal under the default comparers.
    /// </summary>
    [DebuggerHidden]
    public override bool Equals(object value) {
      AddinStack<T0, T1, T2> f = value as AddinStack<T0, T1, T2>;
      return f != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.currentCategory, f.currentCategory) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.generatorHeader, f.generatorHeader) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this.filterInitialized, f.filterInitialized);
    }
    
    [DebuggerHidden]
    public override int GetHashCode() {
      // Same multiply-and-add chain as the two-field holder with a different seed, extended by one
      // more multiply for the width.
      return ((unchecked(1762513860 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.currentCategory)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.generatorHeader)) * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(this.filterInitialized);
    }
    
    /// <summary>
    /// 获取当前实例的字符串形式。
    /// </summary>
    /// <returns>返回当前实例的字符串形式。</returns>
    [DebuggerHidden]
    public override string ToString() {
      // Prints all three fields, for example "{ header = h, valueStrings = v, width = 3 }".
      return string.Format(null, "{{ header = {0}, valueStrings = {1}, width = {2} }}", new object[]{
        this.currentCategory,
        this.generatorHeader,
        this.filterInitialized});
    }
  }
}
