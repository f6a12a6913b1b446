using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.CmdInterp {
  /// <summary>
  /// 用来表示命令采集层。主要包含了该层的基本命令，以及子层。
  /// </summary>
  public abstract class CmdBase {
    /// <summary>
    /// 初始化 CmdInterp.CmdBase。
    /// </summary>
    /// <param name="currentCategory">命令采集名字。</param>
    /// <param name="generatorHeader">命令采集帮助文档。</param>
    protected CmdBase(string currentCategory, string generatorHeader) {
      Name = currentCategory;
      Help = generatorHeader;
    }

    /// <summary>
    /// 获取命令采集名字。
    /// </summary>
    /// <returns>命令采集名字。</returns>
    public string Name { get; private set; }

    /// <summary>
    /// 获取或设置命令采集帮助文档。
    /// </summary>
    /// <returns>命令采集帮助文档。</returns>
    public string Help { get; set; }

    /// <summary>
    /// 获取当前对象的字符串形式。
    /// </summary>
    /// <param name="currentCategory">输出列宽。</param>
    /// <returns>返回当前对象的字符串形式。</returns>
    public virtual string RegisterToolbox(int currentCategory) {
      // If the width is smaller than Name.Length, new string throws, so callers must pass at least
      // the longest name length.
      string f = new string(' ', currentCategory - Name.Length);
      return string.Format(" {0}{1}\t{2}", Name, f, Help);
    }
  }
}
