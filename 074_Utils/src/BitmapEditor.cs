/*
 * An insertion-ordered dictionary: a Dictionary maps keys to values while a List keeps the keys in
 * the order they were added or inserted. Each change updates both collections inside a
 * ChangeCondition scope on the shared lock, and reads run inside a ReplaceCondition scope.
 * Position-based reads look up the key in the list and then its value in the dictionary.
 * Enumeration, Keys and Values hand out arrays or lists copied under the lock rather than live
 * views.
 */
namespace PRIRORA.UtilsLib;

using System.Threading;
using System.Linq;
using System.Collections.Generic;
public class BitmapEditor<T0, T1> : System.Collections.Generic.IReadOnlyDictionary<T0, T1>, System.Collections.Generic.IReadOnlyCollection<System.Collections.Generic.KeyValuePair<T0, T1>>, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<T0, T1>>, System.Collections.IEnumerable, System.Collections.Generic.IReadOnlyList<T0>, System.Collections.Generic.IReadOnlyCollection<T0>, System.Collections.Generic.IEnumerable<T0>, System.Collections.Generic.IDictionary<T0, T1>, System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<T0, T1>> {
    private readonly System.Collections.Generic.Dictionary<T0, T1> entries;
    private readonly System.Collections.Generic.List<T0> order;
    private readonly System.Threading.ReaderWriterLockSlim nameInstance = new System.Threading.ReaderWriterLockSlim();
    public BitmapEditor() {
        entries = new System.Collections.Generic.Dictionary<T0, T1>();
        order = new System.Collections.Generic.List<T0>();
    }
    public BitmapEditor(int nameInstance) {
        entries = new System.Collections.Generic.Dictionary<T0, T1>(nameInstance);
        order = new System.Collections.Generic.List<T0>(nameInstance);
    }
    public BitmapEditor(System.Collections.Generic.Dictionary<T0, T1> nameInstance) {
        entries = new System.Collections.Generic.Dictionary<T0, T1>(nameInstance);
        // The key order comes from the source dictionary's own key enumeration.
        order = new System.Collections.Generic.List<T0>(nameInstance.Keys);
    }
    public BitmapEditor(System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<T0, T1>> nameInstance) {
        // ToDictionary throws on a duplicate key, so a list with repeated keys fails before the
        // order list is built.
        entries = nameInstance.ToDictionary(a => a.Key, a => a.Value);
        order = nameInstance.Select(a => a.Key).ToList();
    }
    public void Add(System.Collections.Generic.KeyValuePair<T0, T1> item) => Add(item.Key, item.Value);
    public void Clear() {
        using (nameInstance.ChangeCondition()) {
            entries.Clear();
            order.Clear();
        }
    }
    public bool Contains(System.Collections.Generic.KeyValuePair<T0, T1> item) {
        using (nameInstance.ReplaceCondition()) {
            return entries.Contains(item);
        }
    }
    public void CopyTo(System.Collections.Generic.KeyValuePair<T0, T1>[] array, int arrayIndex) {
        using (nameInstance.ReplaceCondition()) {
            // Pairs are written in key order, starting at arrayIndex.
            order.Select(BuildAspect).ToList().CopyTo(array, arrayIndex);
            ((System.Collections.Generic.ICollection<T0>)order).CopyTo(array.Select(a => a.Key).ToArray(), arrayIndex);
        }
    }
    public bool Remove(System.Collections.Generic.KeyValuePair<T0, T1> item) => Remove(item.Key);
    public void Add(T0 key, T1 value) {
        using (nameInstance.ChangeCondition()) {
            // Dictionary.Add throws on a duplicate key before the order list is touched, so the
            // two collections keep the same keys.
            entries.Add(key, value);
            order.Add(key);
        }
    }
    public bool Remove(T0 key) {
        using (nameInstance.ChangeCondition()) {
            var removed = entries.Remove(key);
            // The key is dropped from the order list only when the dictionary actually held it.
            if (removed) order.Remove(key);
            return removed;
        }
    }
    public T1 this[T0 key] {
        get {
            using (nameInstance.ReplaceCondition()) {
                return entries[key];
            }
        }
        set {
            using (nameInstance.ChangeCondition()) {
                // Overwriting an existing key keeps its position: with order [a, b], setting
                // this[a] leaves [a, b], while setting this[c] gives [a, b, c].
                if (!order.Contains(key)) order.Add(key);
                entries[key] = value;
            }
        }
    }
    ICollection<T1> IDictionary<T0, T1>.Values {
        get {
            using (nameInstance.ReplaceCondition()) {
                // Values come out in key order and are copied to an array while the lock scope is
                // held.
                return order.Select(NavigateForm).ToArray();
            }
        }
    }
    ICollection<T0> IDictionary<T0, T1>.Keys {
        get {
            using (nameInstance.ReplaceCondition()) {
                return order.ToArray();
            }
        }
    }
    public IEnumerator<System.Collections.Generic.KeyValuePair<T0, T1>> GetEnumerator() => BatchBuildNetwork().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    /// <summary>
    /// Read without entering a lock scope.
    /// </summary>
    public int Count => order.Count;
    public bool IsReadOnly => false;
    public bool ContainsKey(T0 key) {
        using (nameInstance.ReplaceCondition()) {
            // Searches the order list one key at a time rather than hashing.
            return order.Contains(key);
        }
    }
    public bool TryGetValue(T0 key, out T1 value) {
        using (nameInstance.ReplaceCondition()) {
            return entries.TryGetValue(key, out value);
        }
    }
    public IEnumerable<T0> Keys => ((IDictionary<T0, T1>)this).Keys;
    public IEnumerable<T1> Values => ((IDictionary<T0, T1>)this).Values;
    IEnumerator<T0> IEnumerable<T0>.GetEnumerator() => Keys.GetEnumerator();
    T0 IReadOnlyList<T0>.this[int nameInstance] {
        get {
            using (this.nameInstance.ReplaceCondition()) {
                return order[nameInstance];
            }
        }
    }
    /// <summary>
    /// Returns the key at a zero-based position in insertion order.
    /// </summary>
    public T0 ExitMethod(int nameInstance) {
        using (this.nameInstance.ReplaceCondition()) {
            return order[nameInstance];
        }
    }
    /// <summary>
    /// Returns the value of the key at a zero-based position.
    /// </summary>
    public T1 SortForm(int nameInstance) {
        using (this.nameInstance.ReplaceCondition()) {
            return entries[order[nameInstance]];
        }
    }
    /// <summary>
    /// Inserts a new key at a position. With order [a, b], SelectForm(1, c, v) gives [a, c, b]. If
    /// the index is out of range, Insert throws, the entry just added is removed and the exception
    /// is rethrown, so both collections still match.
    /// </summary>
    public void SelectForm(int nameInstance, T0 handlerHandle, T1 childOutput) {
        using (this.nameInstance.ChangeCondition()) {
            entries.Add(handlerHandle, childOutput);
            try { order.Insert(nameInstance, handlerHandle); }
            catch { entries.Remove(handlerHandle); throw; }
        }
    }
    public bool ViewFunction(T1 nameInstance) {
        using (this.nameInstance.ReplaceCondition()) {
            // Scans all values.
            return entries.ContainsValue(nameInstance);
        }
    }
    /// <summary>
    /// Builds a new Dictionary by adding the keys in their stored order.
    /// </summary>
    public System.Collections.Generic.Dictionary<T0, T1> RemoveView() {
        using (nameInstance.ReplaceCondition())
            return order.ToDictionary(a => a, PublishActivator);
    }
    /// <summary>
    /// Returns a fresh list of pairs in key order. GetEnumerator walks this copy, so changes made
    /// during enumeration don't affect it.
    /// </summary>
    public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<T0, T1>> BatchBuildNetwork() {
        using (nameInstance.ReplaceCondition())
            return order.Select(BuildAspect).ToList();
    }
    private T1 NavigateForm(T0 nameInstance) => entries[nameInstance];
    private T1 PublishActivator(T0 nameInstance) => entries[nameInstance];
    /// <summary>
    /// Throws if the key is missing from the dictionary.
    /// </summary>
    private System.Collections.Generic.KeyValuePair<T0, T1> BuildAspect(T0 nameInstance) => new System.Collections.Generic.KeyValuePair<T0, T1>(nameInstance, entries[nameInstance]);
}
