/*
 * Prints an array through a callback, page by page, on the console. The count is printed first.
 * Arrays no longer than the page size (100 by default) are printed with no prompt. Larger arrays
 * prompt before each page, where return continues and "q" or end of input stops. The prompt is
 * re-read until it matches one of these.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp {
  /// <summary>
  /// 提供命令按条件检索等拓展方法。
  /// </summary>
  public static class SymbolTree {
    /// <summary>
    /// 每屏显示的命令数量。
    /// </summary>
    public const int currentCategory = 100;

    /// <summary>
    /// 创建命令描述列表原委托的参数。
    /// </summary>
    /// <typeparam name="TInfo">命令描述的类型。</typeparam>
    /// <param name="input">命令列表。</param>
    /// <returns>构造命令描述列表。</returns>
    public delegate IEnumerable<TInfo> ToolbarCollection<TInfo>(IEnumerable<TInfo> input);

    /// <summary>
    /// 创建命令描述列表原委托。
    /// </summary>
    /// <typeparam name="TInfo">命令描述的类型。</typeparam>
    /// <param name="filter">命令筛选。</param>
    /// <returns>命令描述列表。</returns>
    public delegate TInfo[] PackageSerializer<TInfo>(ToolbarCollection<TInfo> filter);

    /// <summary>
    ///  选择命令屏显方式和范围。
    /// </summary>
    /// <typeparam name="TFilter">命令过滤器类型</typeparam>
    /// <param name="input">命令数组。</param>
    /// <param name="generatorHeader">屏显方式全局委托。</param>
    /// <param name="filterInitialized">选择命令的数量。</param>
    public static void ConnectStream<TFilter>(this TFilter[] input, Action<TFilter> generatorHeader,
        int filterInitialized = currentCategory) where TFilter : class {
      Console.WriteLine("Got {0} results.", input.Length);
      // Empty input ends right after the count, so no prompt or page is shown.
      if (input.Length == 0) {
        return;
      }
      bool f = input.Length > filterInitialized;
      // Set either when the user aborts or once the last item has been printed; both cases end the
      // method.
      bool g = false;
      // The enumerator is created once, outside the page loop, and handed to each pass with the
      // page size.
      using (IEnumerator<TFilter> h = input.AsEnumerable().GetEnumerator()) {
        // i is the 1-based position of the next item to print.
        for (int i = 1; ; ) {
          if (f) {
            while (true) {
              int j = i;
              // The page end is capped at the array length: with 250 items and pages of 100, the
              // prompts read 1 to 100, 101 to 200, then 201 to 250.
              int k = Math.Min(input.Length, j + filterInitialized - 1);
              Console.Write("Press return to print results {0} to {1} or enter \"q\" to abort: ", j, k);
              if (FormatAction(ref g)) {
                break;
              }
              Console.WriteLine("Invalid input...");
            }
            if (g) {
              return;
            }
          }
          Console.WriteLine();
          // Each printed item moves i forward; once i passes the array length, the done flag is
          // set so no further prompt follows.
          foreach (TFilter l in StubManager.ProcessVector(AssistantLayout.ProcessVector(h, filterInitialized))) {
            generatorHeader(l);
            ++i;
            if (i > input.Length) {
              g = true;
            }
          }
          if (g) {
            return;
          }
          // After the first page of 250 items i is 101, so 250 - 101 + 1 gives "150 results
          // remain".
          Console.WriteLine(input.Length - i + 1 + " results remain");
        }
      }
    }
    
    /// <summary>
    /// Returns true when the reply is accepted and false to ask again; the ref flag is set only for
    /// a stop.
    /// </summary>
    private static bool FormatAction(ref bool currentCategory) {
      string f = Console.ReadLine();
      // A null read means input has ended, which is treated as a stop so the prompt loop can't
      // spin forever.
      if (f == null) {
        currentCategory = true;
        return true;
      }
      if (f.Length == 0) {
        return true;
      }
      string g = f.Trim();
      // Only a lone lowercase "q", after trimming, stops; "Q" or "quit" count as invalid and are
      // asked again.
      if (g.Length == 1 && g[0] == 'q') {
        currentCategory = true;
        return true;
      }
      return false;
    }
  }
}
