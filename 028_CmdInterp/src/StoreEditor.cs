/*
 * A named command that runs one of two delegate kinds. The first constructor keeps a parameterless
 * delegate. The second keeps an argument-taking delegate with its argument definitions. AddDisk
 * picks the path by whether definitions exist, and ToString lists them in an aligned column.
 */
using System;
using System.Linq;

namespace PRIRORA.CmdInterp {
  /// <summary>
  /// 用来表示命令编辑器。
  /// </summary>
  public class Cmd : CmdBase {
    /// <summary>
    /// Set only by the first constructor; the second leaves it null.
    /// </summary>
    private readonly CmdDelegate currentCategory;
    private readonly CmdArgsDelegate generatorHeader;
    /// <summary>
    /// Null means the command takes no arguments; AddDisk uses this field, not the delegates, to
    /// pick the call path.
    /// </summary>
    private readonly Argument[] filterInitialized;
    
    /// <summary>
    /// 实例化 CmdInterp.Cmd。
    /// </summary>
    /// <param name="currentCategory">名字字符串。</param>
    /// <param name="generatorHeader">描述信息字符串。</param>
    /// <param name="filterInitialized">执行命令委托。</param>
    public Cmd(string currentCategory, string generatorHeader, CmdDelegate filterInitialized) :
      base(currentCategory, generatorHeader) {
      this.currentCategory = filterInitialized;
      this.generatorHeader = null;
      this.filterInitialized = null;
    }

    /// <summary>
    /// 实例化 CmdInterp.Cmd。
    /// </summary>
    /// <param name="currentCategory">名字字符串。</param>
    /// <param name="generatorHeader">描述信息字符串。</param>
    /// <param name="filterInitialized">执行命令委托。</param>
    /// <param name="firstUserData">命令的参数解析器。</param>
    public Cmd(string currentCategory, string generatorHeader, CmdArgsDelegate filterInitialized,
                  params Argument[] firstUserData) :
                    base(currentCategory, generatorHeader) {
      // Calling the second constructor with no trailing arguments still gives an empty array, not
      // null, so AddDisk takes the argument path.
      this.currentCategory = null;
      this.generatorHeader = filterInitialized;
      this.filterInitialized = firstUserData;
    }

    /// <summary>
    /// 执行命令。
    /// </summary>
    public void AddDisk() {
      // Null argument definitions mean the first constructor was used, so the parameterless
      // delegate is the one that was set.
      if (filterInitialized == null) {
        this.currentCategory();
      } else {
        UserArgumentValues f = new UserArgumentValues(this.filterInitialized);
        // The argument delegate runs only when the values built from the definitions report Valid.
        if (f.Valid) {
          this.generatorHeader(f);
        }
      }
      // A blank line follows every run, whichever path was taken.
      Console.WriteLine();
    }

    /// <summary>
    /// 获取当前实例的字符串形式。
    /// </summary>
    /// <returns>当前实例的字符串形式。</returns>
    public override string ToString() {
      var f = new System.Text.StringBuilder();
      f.AppendLine(" " + Help);
      f.AppendLine();
      if (filterInitialized != null && filterInitialized.Length != 0) {
        // The column width is the length of the longest argument text; for arguments "a" and
        // "path" it is 4, so "a" is padded with three spaces.
        int g = filterInitialized.OrderBy(currentCategory => currentCategory.ToString().Length).
            Last().ToString().Length;
        foreach (Argument h in filterInitialized) {
          f.AppendLine(h.AddDrive(g));
        }
      }
      return f.ToString();
    }
  }
}
