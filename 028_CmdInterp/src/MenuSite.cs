using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using ng = System.Collections.Generic;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using System.Globalization;

namespace PRIRORA.CmdInterp {
  /// <summary>
  /// 用来表示命令采集类。
  /// </summary>
  public class CmdLevel : CmdBase {
    /// <summary>
    /// 显示本层帮助。
    /// </summary>
    public const string optionsCache = "Help";

    /// <summary>
    /// 退出当前层。
    /// </summary>
    public const string fontEnabled = "Quit";
    private CmdLevel activeName;
    
    /// <summary>
    /// 实例化 CmdInterp.CmdLevel。
    /// </summary>
    /// <param name="currentCategory">名字。</param>
    /// <param name="generatorHeader">帮助文档。</param>
    public CmdLevel(string currentCategory, string generatorHeader)
        : this(currentCategory, generatorHeader, true) {
    }
    /// <summary>
    /// Keys compare case-insensitively through ActionDictionary, so "help" and "Help" count as the
    /// same command.
    /// </summary>
    private readonly Dictionary<string, CmdBase> categoryEnabled = new Dictionary<string, CmdBase>(new ActionDictionary());
    
    /// <summary>
    /// 实例化 CmdInterp.CmdLevel。
    /// </summary>
    /// <param name="currentCategory">名字。</param>
    /// <param name="generatorHeader">帮助文档。</param>
    /// <param name="filterInitialized">是否添加退出命令。</param>
    public CmdLevel(string currentCategory, string generatorHeader, bool filterInitialized)
        : base(currentCategory, generatorHeader) {
      // Help is always added; Quit is added only when requested, so a level built with false
      // cannot be left through Quit.
      AddCmd(new Cmd(optionsCache, "Show help for commands at this level",
        FreeIcon));
      if (filterInitialized) {
        AddCmd(new Cmd(fontEnabled, "Return to the level below",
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

    private static bool BuildGroup(CmdBase currentCategory) {
      string f = currentCategory.Name.ToUpper();
      // The check ignores case, as the command lookup does.
      if (f == optionsCache.ToUpper() || f == fontEnabled.ToUpper()) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// 获取或设置下一层io类。
    /// </summary>
    /// <returns>下一层io类。</returns>
    public CmdLevel LastLevel {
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
    public CmdLevel AddCmd(CmdBase currentCategory) {
      try {
        lock (categoryEnabled) {
          // A name that already exists, ignoring case, makes Add throw; the error is traced and
          // rethrown only when ProcessUtil.UnhandledExceptionsTerminateProcess is set.
          categoryEnabled.Add(currentCategory.Name, currentCategory);
        }
      } catch (Exception h) {
        Singleton<Interp>.Instance.Trace.TraceEvent(
          TraceEventType.Error, 0,
          "Attempt to add command with name {0} to level {1} but it already exists {2}.", currentCategory.Name, Name, h);
        if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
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
    public bool RemoveCmd(CmdBase currentCategory) {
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
    public CmdLevel FindOrAddLevel(string currentCategory, string generatorHeader = null) {
      CmdLevel f;
      // The lock is reentrant, so the nested RegisterProcess and AddCmd calls on this
      // thread do not deadlock.
      lock (categoryEnabled) {
        CmdBase i = RegisterProcess(currentCategory);
        if (i != null) {
          f = i as CmdLevel;
          if (f == null) {
            Console.WriteLine("FindOrAddLevel: Command with same name as level {0}", currentCategory);
            // When a plain command already holds the name, a new level is added under a timestamp
            // name (with a number added when that name is taken) instead, and that level is what
            // gets returned.
            string stamp = DateTime.Now.ToString(CultureInfo.InvariantCulture);
            string levelName = stamp;
            for (int n = 2; categoryEnabled.ContainsKey(levelName); n++) {
              levelName = stamp + " " + n;
            }
            AddCmd(f = new CmdLevel(levelName,
              generatorHeader ?? "Command with same name as level in FindOrAddLevel"));
          }
          if (generatorHeader != null) {
            f.Help = generatorHeader;
          }
        } else {
          AddCmd(f = new CmdLevel(currentCategory,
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
    public CmdBase RegisterProcess(string currentCategory) {
      CmdBase f;
      lock (categoryEnabled) {
        // An exact lookup through the case-insensitive comparer is tried first; the key scan is
        // only a fallback.
        if (categoryEnabled.TryGetValue(currentCategory, out f)) {
          return f;
        }
        string i = currentCategory.ToUpper();
        foreach (string k in CopyMemory) {
          if (i == k.UppercaseOnly()) {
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
        if (!Singleton<Interp>.Instance.EndOfLine()) {
          string f = Singleton<Interp>.Instance.GetToken();
          CmdBase i = RegisterProcess(f);
          if (i != null) {
            Console.WriteLine(i);
          } else {
            Console.WriteLine("Unknown command or level '{0}'", f);
          }
        } else {
          // The padding width is the longest command name at this level.
          int currentCategory = categoryEnabled.Values.OrderBy(node => node.Name.Length).Last().Name.Length;
          Action<IEnumerable<CmdBase>> ConnectStream = delegate (IEnumerable<CmdBase> filter) {
            foreach (CmdBase k in filter) {
              Console.WriteLine(k.RegisterToolbox(currentCategory));
            }
          };

          CmdBase[] filter1 = categoryEnabled.Values.OrderBy(node => node.Name).ToArray();
          // Built-in commands are listed first, then a blank line, then the rest; each group is
          // sorted by name.
          CmdBase[] j = filter1.Where(BuildGroup).ToArray();
          ConnectStream(j);
          Console.WriteLine();
          ConnectStream(filter1.Except(j));
        }
      }
    }

    private void CloneComponent() {
      // At the outermost level LastLevel is null, so Quit does nothing there.
      if (LastLevel != null) {
        Singleton<Interp>.Instance.CurrentLevel = LastLevel;
      }
    }
  }
}
