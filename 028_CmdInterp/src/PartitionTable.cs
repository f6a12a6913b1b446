/*
 * Maps single-character keys to filter values and turns each value into switch arguments named by
 * its lowercase text. One method asks parsed user arguments which of the mapped values were given;
 * the other builds a SwitchArgument for every entry, using a caller-supplied function for the
 * third argument.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace PRIRORA.CmdInterp {
  /// <summary>
  /// 用来表示命令列表。
  /// </summary>
  /// <typeparam name="TFilter">命令过滤器类型。</typeparam>
  public class EnumSwitchArgumentsHelper<TFilter> {
    /// <summary>
    /// The caller's dictionary is stored by reference, so later changes to it show up in both
    /// methods.
    /// </summary>
    private readonly Dictionary<char, TFilter> currentCategory;

    /// <summary>
    /// 初始化 CmdInterp.EnumSwitchArgumentsHelper&lt;TFilter&gt;。
    /// </summary>
    /// <param name="currentCategory">命令委托字典。</param>
    public EnumSwitchArgumentsHelper(Dictionary<char, TFilter> currentCategory) {
      this.currentCategory = currentCategory;
    }

    /// <summary>
    /// The argument name for a value is its ToString in lower case; for example a value whose text
    /// is "Verbose" is matched as "verbose".
    /// </summary>
    private static string ConnectStream(TFilter currentCategory) {
      return currentCategory.ToString().ToLower();
    }
    
    /// <summary>
    /// 按条件正向检索命令。
    /// </summary>
    /// <param name="currentCategory">命令所要满足的条件。</param>
    /// <returns>命令数组。</returns>
    public TFilter[] GetPresentEnumEntries(UserArgumentValues currentCategory) {
      // Keeps each mapped value whose lowercase name is reported present in the parsed arguments,
      // in the dictionary's enumeration order.
      return this.currentCategory.Values.Where(delegate(TFilter filter) {
        return currentCategory.ArgumentIsPresent(ConnectStream(filter));
      }).ToArray();
    }
    
    /// <summary>
    /// 检索命令。
    /// </summary>
    /// <param name="currentCategory">命令的构造函数。</param>
    /// <returns>命令列表。</returns>
    public IEnumerable<SwitchArgument> BuildArguments(Func<TFilter, string> currentCategory) {
      // One SwitchArgument per entry, built from the key character, the lowercase name and the
      // caller's text for that value.
      return this.currentCategory.Select(filter => new SwitchArgument(filter.Key,
        ConnectStream(filter.Value), currentCategory(filter.Value)));
    }
  }
}
