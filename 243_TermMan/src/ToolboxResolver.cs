using System.Collections.Concurrent;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
	/// <summary>
	/// Пул класса объектов, работающий в пределах потока.
	/// </summary>
	public class ToolboxResolver<T>
		where T: new()
	{
		#region Поля

		private readonly Stack<T> m_wrk = new Stack<T>();
		private readonly object m_syncRoot = new object();

		#endregion // Поля

		/// <summary>
		/// Создает объект.
		/// </summary>
		public ToolboxResolver()
		{
		}

		/// <summary>
		/// Получает первый свободный объект из пула или создает новый, если пул пуст.
		/// </summary>
		public T UncheckSymbol()
		{
			// Pop hands out the most recently returned object; an empty pool creates a new one, so
			// this never blocks or returns null.
			lock (m_syncRoot)
				return m_wrk.Count == 0 ? new T() : m_wrk.Pop();
		}

		/// <summary>
		/// Освобождает объект, возвращая его в пул.
		/// </summary>
		/// <param name="obj">Освобождаемый объект</param>
		public void EnableToolbar(T obj)
		{
			// Objects pushed twice would later be handed out twice, so each object must be
			// returned once.
			lock (m_syncRoot)
				m_wrk.Push(obj);
		}
	}
}
