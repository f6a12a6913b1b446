/*
 * Abstract base for a command's argument definition, holding a name and help text set once by the
 * constructor. ToString gives the name, and AddDrive pads that text to a column width before a tab
 * and the help.
 */
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
  /// <summary>
  /// 表示解析器基类。
  /// </summary>
  public abstract class Argument {
    private string currentCategory;
    private string generatorHeader;

    /// <summary>
    /// Being internal abstract, this can only be overridden inside the same assembly, so derived
    /// types must live there too.
    /// </summary>
    internal abstract bool ExtractArgumentValue(List<string> currentCategory, List<string> generatorHeader, Dictionary<string, string> filterInitialized);

    /// <summary>
    /// 构造函数。
    /// </summary>
    /// <param name="currentCategory">名字。</param>
    /// <param name="generatorHeader">帮助信息。</param>
    protected Argument(string currentCategory, string generatorHeader) {
      // The setters are private, so name and help are fixed after construction.
      this.Name = currentCategory;
      this.Help = generatorHeader;
    }

    /// <summary>
    /// 获取解析器名字。
    /// </summary>
    /// <returns>解析器名字字符串。</returns>
    public string Name {
      get { return this.currentCategory; }
      private set { this.currentCategory = value; }
    }

    /// <summary>
    /// 获取解析器帮助文本。
    /// </summary>
    /// <returns>解析器帮助文本字符串。</returns>
    public string Help {
      get { return this.generatorHeader; }
      private set { this.generatorHeader = value; }
    }

    /// <summary>
    /// 获取当前实例的字符串形式。
    /// </summary>
    /// <returns>当前实例的字符串形式。</returns>
    public override string ToString() {
      // The name doubles as the display text; Cmd.ToString uses this length to compute the column
      // width.
      return Name;
    }

    /// <summary>
    /// 获取按指定列宽对齐的帮助行。
    /// </summary>
    /// <param name="currentCategory">输出列宽。</param>
    /// <returns>对齐后的帮助行字符串。</returns>
    public virtual string AddDrive(int currentCategory) {
      // AddDrive pads ToString, so an override of ToString changes both the text and the padding.
      string f = ToString();
      // The width must be at least the text length, since a negative count makes the string
      // constructor throw; Cmd passes the longest argument's length, which keeps this at zero or
      // more.
      string g = new string(' ', currentCategory - f.Length);
      // For "a" at width 4 the line is " a   " followed by a tab and the help.
      return string.Format(" {0}{1}\t{2}", f, g, Help);
    }
  }
}
