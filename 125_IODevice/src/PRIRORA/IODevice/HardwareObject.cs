/*
 * Base for hardware objects that tracks whether the item is fitted and raises IsFittedChanged when
 * that flag changes. The setter compares and stores under a lock but raises the change outside it,
 * through the overridable HandleIsFittedChanged. Dispose clears the subscribers once and marks the
 * object disposed, even when cleanup throws.
 */
namespace PRIRORA.IODevice;

using System;

public abstract class HardwareObject : IDisposable {
    /// <summary>Lock for thread safety.</summary>
    private readonly object objLock = new object();

    public bool IsFitted {
        get => isFitted;
        set {
            lock (objLock) {
                if (isFitted == value) {
                    return;
                }
                isFitted = value;
            }
            // Reached only after a real change; it runs outside the lock, so handlers can set
            // IsFitted again without blocking on objLock.
            HandleIsFittedChanged();
        }
    }

    protected virtual void HandleIsFittedChanged() {
        OnIsFittedChanged();
    }

    /// <summary>Is the object fitted.</summary>
    private bool isFitted;

    public event EventHandler IsFittedChanged;

    private void OnIsFittedChanged() {
        IsFittedChanged?.Invoke(this, EventArgs.Empty);
    }

    protected bool Disposed { get; private set; }

    public void Dispose() {
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing) {
        try {
            if (!Disposed) {
                if (disposing) {
                    IsFittedChanged = null;
                }
            }
        } finally {
            Disposed = true;
        }
    }
}
