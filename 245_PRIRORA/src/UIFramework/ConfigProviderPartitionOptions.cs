using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.Severity;

namespace UIFramework
{
    internal class ConfigProviderPartitionOptions : IDisposable
    {
        // Ссылка на диспетчер интерфейса (UI Thread).
        // Нужен чтобы сообщения выдавались на основном UI-потоке.
        private Dispatcher dispatcher;

        // Флаг, указывающий что Dispose был уже вызван.
        private bool disposed;

        // Коллекция состояний по типу объекта, которое можно менять при запущенном в фоне Invoke
        // Используется на конец обработки сообщения (EndInvoke) dispatcher-а,
        // чтобы не запускать Invoke на одни и те же сообщения, идущие один за одним.
        private readonly Dictionary<Type, StateEntry> states;

        // Делегат, выполняемый диспетчером.
        private Action<object, object> dispatcherCallback;

        // Внешний метод, который содержит бизнес-логику по обработке сообщения.
        private StoreInvokerPartitionOptions stateHandler;

        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        /// <param name="handler">
        /// Метод, который необходим для вызова при появлении нового сообщения из диспетчера.
        /// </param>
        /// <param name="capacity">
        /// Количество объектов, с которыми работает диспетчер.
        /// </param>
        public ConfigProviderPartitionOptions(StoreInvokerPartitionOptions handler, int capacity = 2)
        {
            // Инициализируем поля.
            stateHandler = handler;
            // Capacity only presizes the dictionary; more state types than this still work.
            states = new Dictionary<Type, StateEntry>(capacity);
            dispatcherCallback = DispatcherCallback;
            // Application.Current must exist when this is constructed, or this line throws.
            dispatcher = Application.Current.Dispatcher;
        }

        /// <summary>
        /// Объект трейса для StateApplier
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("StateApplier", SourceLevels.Information, !PRIRORA.UtilsLib.Platform.ProcessUtil.IsInDesignMode);


        /// <summary>
        /// Ссылка на диспетчер интерфейса (UI Thread).
        /// Нужен чтобы сообщения выдавались на основном UI-потоке.
        /// </summary>
        public Dispatcher ConnectNode
        {
            get { return dispatcher; }
        }

        /// <summary>
        /// Выполняет смену диспетчера.
        /// </summary>
        /// <param name="newDispatcher">Новый диспетчер.</param>
        public void ChangeCommand(Dispatcher newDispatcher)
        {
            // Callbacks already posted still run on the old dispatcher; only later posts use the
            // new one.
            dispatcher = newDispatcher;
        }

        /// <summary>
        /// Устанавливает состояние по типу объекта (state) в одну из ячеек (id).
        /// Далее при вызовет состояние в фоне, состояние будет сброшено и
        /// переходит в Invoke на том же диспетчере UI, в котором была вызвана функция Set.
        /// </summary>
        /// <typeparam name="TState">Тип состояния.</typeparam>
        /// <param name="state">Значение.</param>
        /// <param name="id">Индекс ячейки.</param>
        /// <param name="idle">Приоритет вызова в диспетчере.</param>
        /// <param name="deferred">Следует ли отложить вызов, даже если текущий поток является потоком диспетчера.</param>
        public bool UncheckAssembly<TState>(TState state, int id, bool idle, bool deferred = false) where TState : class
        {
            // Тип переходной модели
            Type stateType = typeof(TState);
            lock (states)
            {
                if (stateHandler == null)
                    return false;

                // On the dispatcher thread the handler runs at once, under the lock, and any
                // pending entry of the same type is dropped, so its callback finds nothing to
                // apply.
                if (!deferred && ConnectNode.CheckAccess())
                {
                    states.Remove(stateType);
                    // Для текущего потока обрабатываем сообщение сразу.
                    stateHandler(stateType, id, state);
                    return true;
                }

                // Остались ли в диспетчере сообщения для выполнения с данным типом.
                bool needsInvoke = !states.ContainsKey(stateType) || (states[stateType].Id != id);
                // Иначе сохраняем состояние для переходной модели
                states[stateType] = new StateEntry(id, state);

                // Если сообщений нет, нужно запустить в диспетичере делегат.
                if (needsInvoke)
                {
                    // The priority is chosen per call; an entry replaced later keeps the priority
                    // of the call that first posted its callback.
                    dispatcher.BeginInvoke(dispatcherCallback,
                       idle ? DispatcherPriority.ApplicationIdle : DispatcherPriority.Normal, stateType, id);
                }

            }
            return true;
        }

        /// <summary>
        /// Делегат, выполняемый диспетчером. Когда диспетчеру удается "вклиниться" и выполниться,
        /// синхронизируем переходную модель и состояние.
        /// После чего выполняем и вызываем Invoke
        /// </summary>
        private void DispatcherCallback(object typeArg, object idArg)
        {
            try
            {
                Type stateType = typeArg as Type;
                // The arguments arrive boxed as object, so they are unpacked with as; a null type
                // or id makes the match test fail rather than throw.
                int? id = idArg as int?;

                lock (states)
                {
                    // The posted id must match the stored entry's id; a callback whose id was
                    // overwritten by a later set with a different id finds a mismatch and does
                    // nothing, because that later set posted its own callback.
                    if (states.TryGetValue(stateType, out StateEntry accountManager) && id.HasValue && accountManager != null && id.Value == accountManager.Id)
                    {
                        // The entry is removed before the handler runs, so a set made from inside
                        // the handler on another thread posts a fresh callback instead of being
                        // merged into the one now finishing.
                        states.Remove(stateType);
                        stateHandler(stateType, accountManager.Id, accountManager.State);
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"DispatcherCallback: Encountered exception {ex}");
                // The exception is always traced; it is rethrown to the dispatcher only when the
                // process is set to end on unhandled exceptions, otherwise it is swallowed.
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        #region IDisposable members

        /// <summary>
        /// Освобождение занимаемых за время работы ресурсов,
        /// отмена подписки на сообщения, очистка коллекций и т.д.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Освобождение занимаемых за время работы ресурсов,
        /// отмена подписки на сообщения, очистка коллекций и т.д.
        /// </summary>
        /// <param name="disposing">Вызов по Dispose или Finalize.</param>
        private void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                // Clearing under the same lock means a callback already queued finds no entry and
                // does not call the cleared handler.
                lock (states)
                {
                    // After disposal, a set on the dispatcher thread or one that must post a
                    // callback uses these null fields and fails.
                    dispatcherCallback = null;
                    stateHandler = null;
                    states.Clear();
                }
                disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Сигнатура внешнего метода, который содержит
        /// бизнес-логику по обработке сообщений.
        /// </summary>
        /// <param name="stateType">Тип состояния.</param>
        /// <param name="id">Индекс ячейки.</param>
        /// <param name="state">Значение состояния.</param>
        public delegate void StoreInvokerPartitionOptions(Type stateType, int id, object state);


        /// <summary>
        /// Класс, используемый для определения состояний и индекса ячейки.
        /// </summary>
        private class StateEntry
        {
            private readonly int id;
            private readonly object state;
            /// <summary>
            /// Инициализирует новый экземпляр класса.
            /// </summary>
            /// <param name="id">Индекс ячейки.</param>
            /// <param name="state">Значение состояния.</param>
            public StateEntry(int id, object state)
            {
                // Инициализируем поля.
                this.id = id;
                this.state = state;
            }

            /// <summary>
            /// Индекс ячейки.
            /// </summary>
            public int Id
            {
                get { return id; }
            }

            /// <summary>
            /// Состояние.
            /// </summary>
            public object State
            {
                get { return state; }
            }
        }
    }
}
