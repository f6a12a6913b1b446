/*
 * Extends SeverityTraceSource with writers keyed by event id, which can hold events back before
 * they reach the inherited TraceSource methods. Every Write method first calls ShouldTrace for its
 * id and forwards to the matching Trace call only when it returns true. Both constructors register
 * a writer under id 0, either the given one or a new OptionsTypeStubLoader, and SetWriter adds or
 * replaces others. NotifyWriter calls NavigateSolution on the writer for an id, when one exists.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Severity
{
    public class WriterTraceSource : SeverityTraceSource
    {
        #region Fields

        /// <summary>
        /// 按编号存储的日志写入器
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, DirectoryDictionaryStubLoader> writers = new System.Collections.Generic.Dictionary<int, DirectoryDictionaryStubLoader>();

        #endregion


        #region Constructors

        /// <summary>
        /// 构造 WriterTraceSource 类的新实例
        /// </summary>
        /// <param name="name">trace 类型、追踪代码的门户 的名称</param>
        /// <param name="routeExceptions">传给基类的开关（默认值 true）</param>
        /// <param name="writer">指定日志写入器(默认：OptionsTypeStubLoader)</param>
        public WriterTraceSource(string name, bool routeExceptions = true, DirectoryDictionaryStubLoader writer = null)
            : base(name, routeExceptions)
        {
            // Id 0 is filled at construction, so WriteInformation, which always checks id 0, has a
            // writer to consult.
            SetWriter(0, writer ?? new OptionsTypeStubLoader());
        }

        /// <summary>
        ///构造 WriterTraceSource 类的新实例
        /// </summary>
        /// <param name="name">trace 类型、追踪代码的门户 的名称</param>
        /// <param name="level">
        /// 日志级别开关（Off,Error,Warning,Information,Verbose,ActivityTracing,All）
        /// </param>
        /// <param name="routeExceptions">传给基类的开关（默认值 true）</param>
        /// <param name="append">传给基类的开关（默认值 false）</param>
        /// <param name="writer">指定日志写入器(默认：OptionsTypeStubLoader)</param>
        public WriterTraceSource(string name, SourceLevels level, bool routeExceptions = true, bool append = false,
            DirectoryDictionaryStubLoader writer = null)
            : base(name, level, routeExceptions, append)
        {
            SetWriter(0, writer ?? new OptionsTypeStubLoader());
        }

        #endregion


        #region Methods
        public void SetWriter(int id, DirectoryDictionaryStubLoader writer)
        {
            // Indexer assignment replaces the writer for an id that is already present, instead of
            // throwing as Add would.
            this.writers[id] = writer;
        }
    
        public void NotifyWriter(int id)
        {
            DirectoryDictionaryStubLoader log;
            // An id with no writer is ignored.
            if (this.writers.TryGetValue(id, out log))
            {
                log.NavigateSolution();
            }
        }

        /// <summary>
        /// 写入跟踪信息和 ID，后跟用于在缩进前面加上信息的特定于应用程序的默认格式字符串、指定消息和事件类型。
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="id"></param>
        [Conditional("TRACE")]
        public void WriteEvent(TraceEventType eventType, int id)
        {
            // Conditional("TRACE") compiles calls to these methods away in callers built without
            // the TRACE symbol, so neither the check nor the trace call runs there.
            if (!ShouldTrace(id)) return;
            TraceEvent(eventType, id);
        }

        [Conditional("TRACE")]
        public void WriteEvent(TraceEventType eventType, int id, string message)
        {
            if (!ShouldTrace(id)) return;
            TraceEvent(eventType, id, message);
        }

        [Conditional("TRACE")]
        public void WriteEvent(TraceEventType eventType, int id, string format, params object[] args)
        {
            if (!ShouldTrace(id)) return;
            TraceEvent(eventType, id, format, args);
        }

        /// <summary>
        /// 写入跟踪信息，包括对象参数。
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="id"></param>
        /// <param name="data"></param>
        [Conditional("TRACE")]
        public void WriteData(TraceEventType eventType, int id, object data)
        {
            if (!ShouldTrace(id)) return;
            TraceData(eventType, id, data);
        }

        [Conditional("TRACE")]
        public void WriteData(TraceEventType eventType, int id, params object[] data)
        {
            if (!ShouldTrace(id)) return;
            TraceData(eventType, id, data);
        }

        /// <summary>
        /// 写入跟踪信息。
        /// </summary>
        /// <param name="message"></param>
        [Conditional("TRACE")]
        public void WriteInformation(string message)
        {
            // TraceInformation emits with id 0, so the id-0 writer decides whether the message
            // passes.
            if (!ShouldTrace(0)) return;
            TraceInformation(message);
        }

        [Conditional("TRACE")]
        public void WriteInformation(string format, params object[] args)
        {
            if (!ShouldTrace(0)) return;
            TraceInformation(format, args);
        }

        [Conditional("TRACE")]
        public void WriteTransfer(int id, string message, Guid relatedActivityId)
        {
            if (!ShouldTrace(id)) return;
            TraceTransfer(id, message, relatedActivityId);
        }

        private bool ShouldTrace(int id)
        {
            DirectoryDictionaryStubLoader log;
            // Tracing goes ahead when no writer exists for the id or that writer's QuoteOptions
            // returns false. With only writer w0 at id 0, id 7 always passes, and id 0 passes
            // exactly when w0.QuoteOptions() is false.
            return !writers.TryGetValue(id, out log) || !log.QuoteOptions();
        }

    #endregion

}
}
