using System;
using System.Collections.Generic;
using System.Linq;
using CmdInterp;
using ng = System.Collections.Generic;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using System.Globalization;

namespace CmdInterp {
  /// <summary>
  /// 用来表示命令采集类。
  /// </summary>
  public class MenuSite : TreeNodeInvoker {
    /// <summary>
    /// 显示本层帮助。
    /// </summary>
    public const string optionsCache = "Help";

    /// <summary>
    /// 退出当前层。
    /// </summary>
    public const string fontEnabled = "Quit";
    private MenuSite activeName;
    
    /// <summary>
    /// 实例化 CmdInterp.MenuSite。
    /// </summary>
    /// <param name="currentCategory">名字。</param>
    /// <param name="generatorHeader">帮助文档。</param>
    public MenuSite(string currentCategory, string generatorHeader)
        : this(currentCategory, generatorHeader, true) {
    }
    /// <summary>
    /// Keys compare case-insensitively through ActionDictionary, so "help" and "Help" count as the
    /// same command.
    /// </summary>
    private readonly Dictionary<string, TreeNodeInvoker> categoryEnabled = new Dictionary<string, TreeNodeInvoker>(new ActionDictionary());
    
    /// <summary>
    /// 实例化 CmdInterp.MenuSite。
    /// </summary>
    /// <param name="currentCategory">名字。</param>
    /// <param name="generatorHeader">帮助文档。</param>
    /// <param name="filterInitialized">是否添加退出命令。</param>
    public MenuSite(string currentCategory, string generatorHeader, bool filterInitialized)
        : base(currentCategory, generatorHeader) {
      // Help is always added; Quit is added only when requested, so a level built with false
      // cannot be left through Quit.
      UnregisterActivator(new StoreEditor(optionsCache, "Show help for commands at this level",
        FreeIcon));
      if (filterInitialized) {
        UnregisterActivator(new StoreEditor(fontEnabled, "Return to the level below",
          CloneComponent));
      }
    }

    private class ActionDictionary : IEqualityComparer<string> {
      public bool Equals(string x, string y) {
        // ToUpper uses the current culture; a null name throws NullReferenceException.
        return x.ToUpper() == y.ToUpper();
      }

      public int GetHashCode(string obj) {
        return obj.ToUpper().GetHashCode();
      }
    }

    private static bool BuildGroup(TreeNodeInvoker currentCategory) {
      string f = currentCategory.Name;
      // This is an ordinal, case-sensitive check against the two built-in names.
      if (f == optionsCache || f == fontEnabled) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// 获取或设置下一层io类。
    /// </summary>
    /// <returns>下一层io类。</returns>
    public MenuSite LastLevel {
      get { return this.activeName; }
      set { this.activeName = value; }
    }

    /// <summary>
    /// Only the fetch is locked; the live key view is enumerated after the lock is released, so
    /// callers must hold the lock themselves, as RegisterProcess does.
    /// </summary>
    private ng.IEnumerable<string> CopyMemory {
      get {
        lock (categoryEnabled) {
          return categoryEnabled.Keys;
        }
      }
    }

    /// <summary>
    /// 添加命名采集。
    /// </summary>
    /// <param name="currentCategory">命名采集类。</param>
    /// <returns>当前采集层实例。</returns>
    public MenuSite UnregisterActivator(TreeNodeInvoker currentCategory) {
      try {
        lock (categoryEnabled) {
          // A name that already exists, ignoring case, makes Add throw; the error is traced and
          // rethrown only when ProcessUtil.UncheckPage is set.
          categoryEnabled.Add(currentCategory.Name, currentCategory);
        }
      } catch (Exception h) {
        Singleton<AspectService>.Instance.ProcessBookmark.TraceEvent(
          TraceEventType.Error, 0,
          "Attempt to add command with name {0} to level {1} but it already exists {2}.", currentCategory.Name, Name, h);
        if (ProcessUtil.UncheckPage) {
          throw;
        }
      }
      // The same level is returned so that calls can be chained.
      return this;
    }

    /// <summary>
    /// 移除命名采集。
    /// </summary>
    /// <param name="currentCategory">命名采集。</param>
    /// <returns>bool型结果。</returns>
    public bool ReduceDialog(TreeNodeInvoker currentCategory) {
      // Help and Quit are protected, so FreeIcon always has at least Help to list.
      if (BuildGroup(currentCategory)) {
        throw new InvalidOperationException(currentCategory.Name + " command can not be removed from any level.");
      }
      lock (categoryEnabled) {
        return categoryEnabled.Remove(currentCategory.Name);
      }
    }

    /// <summary>
    /// 获取或添加命名采集层。
    /// </summary>
    /// <param name="currentCategory">命名采集层。</param>
    /// <param name="generatorHeader">帮助文档。</param>
    /// <returns>当前采集层实例。</returns>
    public MenuSite OpenWindow(string currentCategory, string generatorHeader = null) {
      MenuSite f;
      // The lock is reentrant, so the nested RegisterProcess and UnregisterActivator calls on this
      // thread do not deadlock.
      lock (categoryEnabled) {
        TreeNodeInvoker i = RegisterProcess(currentCategory);
        if (i != null) {
          f = i as MenuSite;
          if (f == null) {
            Console.WriteLine("FindOrAddLevel: Command with same name as level {0}", currentCategory);
            // When a plain command already holds the name, a new level is added under a timestamp
            // name instead, and that level is what gets returned.
            UnregisterActivator(f = new MenuSite(DateTime.Now.ToString(CultureInfo.InvariantCulture),
              generatorHeader ?? "Command with same name as level in FindOrAddLevel"));
          }
          if (generatorHeader != null) {
            f.Help = generatorHeader;
          }
        } else {
          UnregisterActivator(f = new MenuSite(currentCategory,
            generatorHeader ?? "No help specified by FindOrAddLevel"));
        }
      }
      return f;
    }

    /// <summary>
    /// 尝试获取命名采集。
    /// </summary>
    /// <param name="currentCategory">命名采集名。</param>
    /// <returns>当前采集层实例。</returns>
    public TreeNodeInvoker RegisterProcess(string currentCategory) {
      TreeNodeInvoker f;
      lock (categoryEnabled) {
        // An exact lookup through the case-insensitive comparer is tried first; the key scan is
        // only a fallback.
        if (categoryEnabled.TryGetValue(currentCategory, out f)) {
          return f;
        }
        string i = currentCategory.ToUpper();
        foreach (string k in CopyMemory) {
          if (i == PathStack.BuildGroup(k)) {
            return categoryEnabled[k];
          }
        }
      }
      return null;
    }

    /// <summary>
    /// 获取当前实例的字符串形式。
    /// </summary>
    /// <returns>当前实例的字符串形式。</returns>
    public override string ToString() {
      return Help;
    }

    private void FreeIcon() {
      Console.WriteLine();
      lock (categoryEnabled) {
        // This is only a guard; Help can never be removed, so the count is at least one after
        // construction.
        if (categoryEnabled.Count == 0) {
          return;
        }
        if (!Singleton<AspectService>.Instance.EditMenuItem()) {
          string f = Singleton<AspectService>.Instance.QuoteView();
          TreeNodeInvoker i = RegisterProcess(f);
          if (i != null) {
            Console.WriteLine(i);
          } else {
            Console.WriteLine("Unknown command or level '{0}'", f);
          }
        } else {
          // The padding width is the longest command name at this level.
          int currentCategory = categoryEnabled.Values.OrderBy(node => node.Name.Length).Last().Name.Length;
          Action<IEnumerable<TreeNodeInvoker>> ConnectStream = delegate (IEnumerable<TreeNodeInvoker> filter) {
            foreach (TreeNodeInvoker k in filter) {
              Console.WriteLine(k.RegisterToolbox(currentCategory));
            }
          };

          TreeNodeInvoker[] filter1 = categoryEnabled.Values.OrderBy(node => node.Name).ToArray();
          // Built-in commands are listed first, then a blank line, then the rest; each group is
          // sorted by name.
          TreeNodeInvoker[] j = filter1.Where(BuildGroup).ToArray();
          ConnectStream(j);
          Console.WriteLine();
          ConnectStream(filter1.Except(j));
        }
      }
    }

    private void CloneComponent() {
      // At the outermost level LastLevel is null, so Quit does nothing there.
      if (LastLevel != null) {
        Singleton<AspectService>.Instance.SortAddin = LastLevel;
      }
    }
  }
}
