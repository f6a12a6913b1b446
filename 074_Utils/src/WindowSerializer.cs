/*
 * Sequence helpers built on LINQ: null filtering, joining items into text, cutting a sequence at a
 * reference-equal target, flattening trees in pre- or post-order, and turning column-major item
 * lists into row order. The iterator methods stay lazy. The joining, wrapping, action and
 * duplicate methods enumerate the source at once. Small private classes carry the state for the
 * delegates given to SkipWhile, column enumeration and the duplicate check.
 */
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;


namespace PRIRORA.UtilsLib {
  public static class WindowSerializer {
    public static IEnumerable<T> LoadCommand<T>(this IEnumerable<T> e)
      where T : class {
      return e.Where(x => x != null);
    }

    [PublicAPI]
    public static string CleanEditor(
      this IEnumerable e,
      bool previousCategory = false,
      bool nameCollection = false,
      string activeLine = " ") {

      // A null sequence gives a literal marker. Otherwise the items are cast to object and passed
      // to the generic overload.
      if (e == null) {
        return "NULL!";
      }

      return e.Cast<object>().CleanEditor(previousCategory, nameCollection, activeLine);
    }

    [PublicAPI]
    public static string CleanEditor<T>(
      this IEnumerable<T> e,
      bool previousCategory = false,
      bool nameCollection = false,
      string activeLine = " ") {

      if (e == null) {
        return "NULL!";
      }

      // Materialized first so the count is known, which lets the loop leave out the separator
      // after the last item.
      T[] items = e.ToArray();

      int count = items.Length;
      if (count == 0) {
        return "";
      }

      int index = 0;
      StringBuilder builder = new StringBuilder();
      foreach (T item in items) {
        index++;
        var isLast = index == count;

        // Each item is wrapped in double quotes when asked. A null item appends nothing, giving an
        // empty pair of quotes.
        if (nameCollection) {
          builder.Append("\"");
        }
        builder.Append(item);
        if (nameCollection) {
          builder.Append("\"");
        }

        if (!isLast) {
          // In line mode the separator goes before the newline only if it has visible characters.
          // With items 1 and 2, " " gives "1", newline, "2", while "," gives "1,", newline, "2".
          if (previousCategory) {
            if (!string.IsNullOrWhiteSpace(activeLine)) {
              builder.Append(activeLine);
            }
            builder.AppendLine();
          }
          else {
            builder.Append(activeLine);
          }
        }
      }

      return builder.ToString();
    }

    [DebuggerNonUserCode]
    public static IEnumerable<T> PublishProject<T>(this IEnumerable<T> e, [NotNull] T previousCategory)
      where T : class {

      // Skips items until the first one reference-equal to the target. The target and all items
      // after it are kept. If it never appears, the result is empty.
      SkipUntilCondition<T> condition = new SkipUntilCondition<T>();
      condition.target = previousCategory;
      return e.SkipWhile(condition.IsNotTarget);
    }

    [DebuggerNonUserCode]
    public static IEnumerable<T> ListView<T>(this IEnumerable<T> e, [NotNull] T previousCategory)
      where T : class {

      // Yields items up to and including the first reference-equal target, or every item if the
      // target never appears.
      foreach (T item in e) {
        yield return item;

        if (item == previousCategory) {
          yield break;
        }
      }
    }

    public static IEnumerable<T> CleanFunction<T>(this IEnumerable<T> e, Func<T, IEnumerable<T>> previousCategory)
      where T : class {

      if (e == null) {
        yield break;
      }

      // Pre-order: each item comes before its descendants. Null items are yielded but not
      // expanded. A null child sequence yields nothing because the recursive call checks for null.
      foreach (T item in e) {
        yield return item;

        if (item == null) {
          continue;
        }

        foreach (T child in previousCategory(item).CleanFunction(previousCategory)) {
          yield return child;
        }
      }
    }

    public static IEnumerable<T> JoinMemory<T>(this IEnumerable<T> e, Func<T, IEnumerable<T>> previousCategory)
      where T : class {

      if (e == null) {
        yield break;
      }

      // Post-order: descendants come before their parent. Null items are yielded in place without
      // calling the delegate.
      foreach (T item in e) {
        if (item == null) {
          yield return null;
          continue;
        }

        foreach (T child in previousCategory(item).JoinMemory(previousCategory)) {
          yield return child;
        }

        yield return item;
      }
    }

    public static IEnumerable<object> UpdateDirectory(this IEnumerable<object> e, int previousCategory) {
      var source = new ColumnSource();
      source.items = e.ToArray();
      // Ceiling division gives the number of rows. 7 items in 3 columns give (7+2)/3 = 3 rows, so
      // column c starts at index 3c.
      source.rowCount = (source.items.Length + previousCategory - 1) / previousCategory;
      var columns = Enumerable.Range(0, previousCategory).Select(source.GetColumn).ToArray();

      for (int row = 0; row < source.rowCount; row++) {
        // Each row advances the columns left to right and stops at the first exhausted one. For
        // items a to g in 3 columns, the columns start at a, d and g, and the rows yield a d g, b
        // e, c f.
        IEnumerator<IEnumerator<object>> advancedColumns = columns
          .TakeWhile(column => column.MoveNext())
          .GetEnumerator();

        while (advancedColumns.MoveNext()) {
          object value = advancedColumns.Current.Current;

          yield return value;
        }
        advancedColumns.Dispose();
      }
    }

    public static ReadOnlyObservableCollection<T> EnableDisk<T>(this IEnumerable<T> e) {
      // The items are copied into a new ObservableCollection, so later changes to the source are
      // not reflected.
      return new ReadOnlyObservableCollection<T>(new ObservableCollection<T>(e));
    }

    public static void AddOutline<T>(this IEnumerable<T> e, Action<T> previousCategory) {
      foreach (T item in e) {
        previousCategory(item);
      }
    }

    /// <summary>
    /// Any stops at the first item whose HashSet.Add fails. Null is treated like any other value.
    /// </summary>
    public static bool AddDockingPane<T>(this IEnumerable<T> e) {
      DuplicateCheck<T> check = new DuplicateCheck<T>();
      check.seen = new HashSet<T>();
      return e.Any(check.IsDuplicate);
    }

    private sealed class SkipUntilCondition<T0> where T0 : class {
      public T0 target;

      internal bool IsNotTarget(T0 item) {
        // The target is compared as an object reference, so equality overloads on T are not used.
        return (item == (object) this.target) == false;
      }
    }

    private sealed class ColumnSource {
      public object[] items;
      public int rowCount;

      internal IEnumerator<object> GetColumn(int column) {
        return this.items.Skip(column * this.rowCount).GetEnumerator();
      }
    }

    private sealed class DuplicateCheck<T0> {
      public HashSet<T0> seen;

      internal bool IsDuplicate(T0 item) {
        return this.seen.Add(item) == false;
      }
    }
  }
}
