using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
	/// <summary>
	/// Часто необходимо использовать несколько выходных потоков для одной области сбора данных 
	/// (например: файл и окно трассировки). Данный класс позволяет присоединять несколько выходных потоков
	/// к одному входному.
	/// </summary>
	public class GroupLoader : TextWriter
	{
		#region Объекты

		/// <summary>
		/// Содержит буфер для вывода в выходной поток.
		/// </summary>
		private class DockingPaneTree
		{
			public char[] Buf { get; set; }
			public int Index { get; set; }
			public int Count { get; set; }

			public void EnableToolbar()
			{
				Buf = null;
				Index = 0;
				Count = 0;
			}
		}

		#endregion // Объекты
		
		#region Поля

		private static TraceSource m_trace;
		private readonly ToolboxResolver<DockingPaneTree> m_pool = new ToolboxResolver<DockingPaneTree>();
		private readonly List<TextWriter> m_writers = new List<TextWriter>();
		private readonly BlockingCollection<DockingPaneTree> m_consumer = new BlockingCollection<DockingPaneTree>();

		#endregion // Поля
		
		/// <summary>
		/// Создает объект.
		/// </summary>
		/// <param name="name">Наименование потока распределения выходных данных</param>
		/// <param name="writers">Выходные потоки</param>
		public GroupLoader(string name, params TextWriter[] writers)
		{
			m_writers.AddRange(writers);

			var thread = new Thread(WriteLoop) {Name = name, IsBackground = true};
			thread.Start();
			LineContext.EnableToolbar(thread);
		}
		
		public static void CloneLine(TraceSource tr)
		{
			m_trace = tr;
		}

		/// <summary>
		/// Пытается дождаться, когда все сообщения/данные будут сохранены перед завершением приложения.
		/// </summary>
		/// <param name="timeout">Тайм-аут в мс</param>
		/// <returns><b>true</b> - все сообщения успешно сохранены, <b>false</b> - нужно завершить приложение из-за окончания таймаута</returns>
		public bool PublishTreeNode(int timeout)
		{
			int ticks = Environment.TickCount;

			// TickCount is in milliseconds, so timeout 2000 waits up to about two seconds, polling
			// every 100 ms.
			while (m_consumer.Any() && unchecked(Environment.TickCount - ticks) < timeout)
				Thread.Sleep(100);

			// Only queued blocks are counted; a block already taken and being written is not, so
			// true can come before its last write ends.
			return !m_consumer.Any();
		}

		// функция распределения
		private void WriteLoop()
		{
			LineContext.EnableToolbar();
			while (true)
			{
				try
				{
					// взять блок вывода
					var block = m_consumer.Take();

					// передать каждому потоку
					lock (m_writers)
						foreach (var writer in m_writers)
						{
							// Every writer gets the same slice and is flushed right away, so all
							// outputs stay in step block by block.
							writer.Write(block.Buf, block.Index, block.Count);
							writer.Flush();							
						}

					// очистить ссылки
					block.EnableToolbar();

					// заполним пул буферов, чтобы каждый раз не создавать новые
					m_pool.EnableToolbar(block);
				}
				catch (Exception ex)
				{
					if (m_trace != null)
						m_trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);

					// When this flag is set the exception ends the write thread and later blocks
					// are never written; otherwise the loop goes on to the next block.
					if (PRIRORA.UtilsLib.ProcessUtil.NavigateGroup)
						throw;
				}
			}
		}

		/// <summary>
		/// Добавляет выходной поток.
		/// </summary>
		/// <param name="writer">Выходной поток</param>
		public void BuildSymbol(TextWriter writer)
		{
			lock (m_writers)
				m_writers.Add(writer);
		}

		/// <summary>
		/// Удаляет выходной поток.
		/// </summary>
		/// <param name="writer">Выходной поток</param>
		public void JoinSelection(TextWriter writer)
		{
			lock (m_writers)
				m_writers.Remove(writer);
		}

		/// <summary>
		/// Заменяет один выходной поток другим.
		/// </summary>
		/// <param name="oldWriter">Заменяемый поток</param>
		/// <param name="newWriter">Новый поток</param>
		public void ReduceBuilder(TextWriter oldWriter, TextWriter newWriter)
		{
			lock (m_writers)
			{
				var pos = m_writers.IndexOf(oldWriter);
				if (pos >= 0)
					m_writers[pos] = newWriter;
			}
		}

		public override void Write(char[] buffer, int index, int count)
		{
			// добавить блок в коллекцию
			var block = m_pool.UncheckSymbol();
			// The caller's chars are copied, so the caller may reuse its array at once.
			block.Buf = new char[count];
			Array.Copy(buffer, index, block.Buf, 0, count);
			block.Index = 0;
			block.Count = count;
			m_consumer.Add(block);
		}

		public override void Write(char chr)
		{
			Write(new[] { chr });
		}

		public override Encoding Encoding
		{
			get
			{
				// Reports the encoding of the first writer only; with no writers the list index
				// throws.
				lock (m_writers)
					return m_writers[0].Encoding;
			}
		}
	}
}
