using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Абстрактный обработчик события или обёртка для действия сессии. </summary>
    internal abstract class SessionEventsHandler
    {
        #region Abstract members.

        /// <summary>
        /// Получить значение, показывающее может ли обрабатывать тип. </summary>
        /// <param name="eventType">
        /// Тип события. </param>
        /// <returns>
        /// True если обработчик события может обработать событие. </returns>
        public abstract bool CanHandle(Type eventType);

        /// <summary>
        /// Получить признак, что действие уже выполнено и повторять его не нужно. </summary>
        public abstract bool IsCoveredByRefresh { get; } 

        /// <summary>
        /// Выполняет специализированные действия перед их выполнением для сопутствующих событий. </summary>
        /// <param name="events">
        /// Группа событий. </param>
        /// <param name="session">
        /// Сессия, для которой выполняются действия. </param>
        /// <returns>
        /// True - если необходимо выполнение действий для сопутствующих событий, иначе False. </returns>
        public abstract bool Handle(
            IEnumerable<object> events,
            QuerySession session);

        #endregion
    }

    /// <summary>
    /// Обработчик событий, требующих полного обновления. </summary> 
    internal sealed class RefreshEventsHandler : SessionEventsHandler
    {
        /// <summary>
        /// Типы событий. </summary>
        [Flags]
        public enum RefreshEventType
        {
            /// <summary>
            /// Нет события. </summary> 
            None = 0,

            /// <summary>
            /// Регистрация адреса в менеджере. </summary>
            DomainRegistered = 0x001,

            /// <summary>
            /// Разрегистрация адреса в менеджере. </summary>
            DomainUnregistered = 0x002,

            /// <summary>
            /// Изменились слои адреса в менеджере. </summary>
            DomainLayersChanged = 0x004,

            /// <summary>
            /// Изменилась группа адреса. </summary>
            DomainGroupChanged = 0x008
        }

        /// <summary>
        /// Получить признак, что действие уже выполнено и повторять его не нужно. </summary> 
        public override bool IsCoveredByRefresh
        {
            // A full refresh also covers other refresh groups later in the same batch.
            get { return true; }
        }

        /// <summary>
        /// Получить значение, показывающее может ли обрабатывать тип. </summary>
        /// <param name="eventType">
        /// Тип события. </param>
        /// <returns>
        /// True если обработчик события может обработать тип. </returns>
        public override bool CanHandle(
            Type eventType)
        {
            return eventType == typeof (RefreshEventType);
        }

        /// <summary>
        /// Подвести результаты обработки событий. </summary>
        /// <param name="events">
        /// Группа событий. </param>
        /// <param name="session">
        /// Сессия, для которой выполняется обработка событий. </param>
        /// <returns>
        /// Признак, что необходимо выполнить действия для сопутствующих событий. </returns> 
        public override bool Handle(
            IEnumerable<object> events,
            QuerySession session)
        {
            // Full refresh of the session; returning true tells the batch loop to skip later
            // groups that are covered by refresh.
            session.UncheckProjectAndPublishLine();
            return true;
        }
    }

    /// <summary>
    /// Обработчик события построения маршрута. </summary> 
    internal sealed class RouteMadeEventsHandler : SessionEventsHandler
    {
        /// <summary>
        /// Обёртка события построения маршрута. </summary>
        public class RouteMadeEvent
        {
            /// <summary>
            /// Обёртка события построения маршрута. </summary>
            /// <param name="route">
            /// Построенный маршрут. </param>
            public RouteMadeEvent(Route route)
            {
                this.route = route;
            }

            /// <summary>
            /// Получить построенный маршрут. </summary> 
            public Route Route { get { return route; } }

            private readonly Route route;
        }

        /// <summary>
        /// Получить признак, что действие уже выполнено и повторять его не нужно. </summary> 
        public override bool IsCoveredByRefresh
        {
            get { return false; }
        }

        /// <summary>
        /// Получить значение, показывающее может ли обрабатывать тип. </summary>
        /// <param name="eventType">
        /// Тип события. </param>
        /// <returns>
        /// True если обработчик события может обработать тип. </returns>
        public override bool CanHandle(
            Type eventType)
        {
            return eventType == typeof (RouteMadeEvent);
        }

        /// <summary>
        /// Подвести результаты обработки событий. </summary>
        /// <param name="events">
        /// Группа событий. </param>
        /// <param name="session">
        /// Сессия, для которой выполняется обработка событий. </param>
        /// <returns>
        /// Признак, что необходимо выполнить действия для сопутствующих событий. </returns> 
        public override bool Handle(
            IEnumerable<object> events,
            QuerySession session)
        {
            // Every made route in the group is passed at once, so the session updates the results
            // in one call.
            IEnumerable<Route> routes =
                events.OfType<RouteMadeEvent>()
                      .Select(
                          routeEvent => routeEvent.Route);
            session.QuoteBitmapAndPublishLine(routes);
            // Returns false so later groups in the batch are still handled.
            return false;
        }
    }

    /// <summary>
    /// Обработчик события разрыва маршрута. </summary> 
    internal sealed class RouteUnmadeEventsHandler : SessionEventsHandler
    {
        /// <summary>
        /// Обёртка события разрыва маршрута. </summary>
        public class RouteUnmadeEvent
        {
            /// <summary>
            /// Обёртка события разрыва маршрута. </summary>
            /// <param name="route">
            /// Разорванный маршрут. </param>
            public RouteUnmadeEvent(Route route)
            {
                this.route = route;
            }

            /// <summary>
            /// Получить разорванный маршрут. </summary> 
            public Route Route { get { return route; } }

            private readonly Route route;
        }

        /// <summary>
        /// Получить признак, что действие уже выполнено и повторять его не нужно. </summary> 
        public override bool IsCoveredByRefresh
        {
            get { return false; }
        }

        /// <summary>
        /// Получить значение, показывающее может ли обрабатывать тип. </summary>
        /// <param name="eventType">
        /// Тип события. </param>
        /// <returns>
        /// True если обработчик события может обработать тип. </returns>
        public override bool CanHandle(
            Type eventType)
        {
            return eventType == typeof (RouteUnmadeEvent);
        }

        /// <summary>
        /// Подвести результаты обработки событий. </summary>
        /// <param name="events">
        /// Группа событий. </param>
        /// <param name="session">
        /// Сессия, для которой выполняется обработка событий. </param>
        /// <returns>
        /// Признак, что необходимо выполнить действия для сопутствующих событий. </returns> 
        public override bool Handle(
            IEnumerable<object> events,
            QuerySession session)
        {
            IEnumerable<Route> routes =
                events.OfType<RouteUnmadeEvent>()
                      .Select(
                          routeEvent => routeEvent.Route);
            // Routes in the group are passed together; returning false does not mark a refresh.
            session.ViewContextAndPublishLine(routes);
            return false;
        }
    }

    /// <summary>
    /// Обработчик события изменения имени адреса. </summary> 
    internal sealed class NameChangedEventsHandler : SessionEventsHandler
    {
        #region Overrides,

        /// <summary>
        /// Получить признак, что действие уже выполнено и повторять его не нужно. </summary> 
        public override bool IsCoveredByRefresh
        {
            // A name change group after a full refresh in the same batch is skipped.
            get { return true; }
        }

        /// <summary>
        /// Получить значение, показывающее может ли обрабатывать тип. </summary>
        /// <param name="eventType">
        /// Тип события. </param>
        /// <returns>
        /// True если обработчик события может обработать событие. </returns>
        public override bool CanHandle(
            Type eventType)
        {
            return eventType ==
                typeof (NameChangedEventArgs<Address>);
        }

        /// <summary>
        /// Подвести результаты обработки событий. </summary>
        /// <param name="events">
        /// Группа событий. </param>
        /// <param name="session">
        /// Сессия, для которой выполняется обработка событий. </param>
        /// <returns>
        /// Признак, что необходимо выполнить действия для сопутствующих событий. </returns> 
        public override bool Handle(
            IEnumerable<object> events,
            QuerySession session)
        {
            // Only the name change args in the group are passed; other objects are filtered out by
            // type.
            session.SelectPackageAndPublishLine(
                events.OfType
                      <NameChangedEventArgs<Address>>());
            return false;
        }
        #endregion
    }

    /// <summary>
    /// Обработчик события обновления сетевого статуса адреса. </summary> 
    internal sealed class NetworkStatusEventsHandler : SessionEventsHandler
    {
        /// <summary>
        /// Получить значение, показывающее может ли обрабатывать тип. </summary>
        /// <param name="eventType">
        /// Тип события. </param>
        /// <returns>
        /// True если обработчик события может обработать событие. </returns>
        public override bool CanHandle(
            Type eventType)
        {
            return eventType ==
                typeof (NetworkStatusEventArgs<Address>);
        }

        /// <summary>
        /// Получить признак, что действие уже выполнено и повторять его не нужно. </summary> 
        public override bool IsCoveredByRefresh
        {
            // A network status group after a full refresh in the same batch is skipped.
            get { return true; }
        }

        /// <summary>
        /// Подвести результаты обработки событий. </summary>
        /// <param name="events">
        /// Группа событий. </param>
        /// <param name="session">
        /// Сессия, для которой выполняется обработка событий. </param>
        /// <returns>
        /// Признак, что необходимо выполнить действия для сопутствующих событий. </returns> 
        public override bool Handle(
            IEnumerable<object> events,
            QuerySession session)
        {
            // Passes the network status args of the group in one call.
            session.CheckBookmarkAndPublishLine(
                events
                    .OfType<NetworkStatusEventArgs<Address>>());
            return false;
        }
    }
}
