/*
 * An exception type that carries a message and, optionally, an inner cause.
 */
namespace Project {
using System;

public class QueueManager : Exception {
    /// <summary>
    /// Both arguments go unchanged to the base Exception constructor.
    /// </summary>
    public QueueManager(string childHandler, Exception sessionPosition) : base(childHandler, sessionPosition) {
    }

    public QueueManager(string childHandler) : base(childHandler) {
    }
}
}
