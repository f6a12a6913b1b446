using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Обработчик событий изменения имени домена.
    /// </summary>
    internal sealed class NameChangedConditionSet : FunctionSiteConditionSet
    {
        /// <summary>
        /// Инициализирует экземпляр.
        /// </summary>
        public NameChangedConditionSet()
        {
        }

        /// <summary>
        /// Получает значение, определяющее, пропускается ли данный обработчик,
        /// если один из предыдущих обработчиков отменил дальнейшую обработку.
        /// </summary>
        public override bool HideEmulator => true;

        /// <summary>
        /// Получает значение, определяющее, привязано
        /// ли данное условие к событиям менеджера доменов с указанным типом данных.
        /// </summary>
        /// <param name="eventArgsType">Тип данных события менеджера доменов.</param>
        /// <returns>
        /// Значение <see langword="true"/>, если данное условие привязано
        /// к событиям менеджера доменов с указанным типом данных;
        /// значение <see langword="false"/> в противном случае.
        /// </returns>
        public override bool PublishAssistant(Type eventArgsType)
        {
            return eventArgsType == typeof(NameChangedEventArgs<Address>);
        }

        /// <summary>
        /// Обрабатывает накопленные данные.
        /// </summary>
        /// <param name="eventDatas">События, данные которых требуется обработать.</param>
        /// <param name="session">Экземпляр <see cref="QuerySession"/>,
        /// для которого требуется обработать данные.</param>
        /// <returns>
        /// Значение <see langword="true"/>, если последующие обработчики, допускающие пропуск,
        /// выполнять не следует; значение <see langword="false"/> в противном случае.
        /// </returns>
        public override bool DeleteStore(IEnumerable<object> eventDatas, QuerySession session)
        {
            // This handler always returns false, so it never stops later handlers. Its
            // HideEmulator being true means it is itself skipped once an earlier handler aborts.
            session.ReplaceActivityAndPublishAssistant(
                eventDatas.OfType<NameChangedEventArgs<Address>>()
                );
            return false;
        }
    }

    /// <summary>
    /// Обработчик событий изменения состояния сети домена.
    /// </summary>
    internal sealed class NetworkStatusConditionSet : FunctionSiteConditionSet
    {
        /// <summary>
        /// Инициализирует экземпляр.
        /// </summary>
        public NetworkStatusConditionSet()
        {
        }

        /// <summary>
        /// Получает значение, определяющее, привязано
        /// ли данное условие к событиям менеджера доменов с указанным типом данных.
        /// </summary>
        /// <param name="eventArgsType">Тип данных события менеджера доменов.</param>
        /// <returns>
        /// Значение <see langword="true"/>, если данное условие привязано
        /// к событиям менеджера доменов с указанным типом данных;
        /// значение <see langword="false"/> в противном случае.
        /// </returns>
        public override bool PublishAssistant(Type eventArgsType)
        {
            return eventArgsType == typeof(NetworkStatusEventArgs<Address>);
        }
        /// <summary>
        /// Получает значение, определяющее, пропускается ли данный обработчик,
        /// если один из предыдущих обработчиков отменил дальнейшую обработку.
        /// </summary>
        public override bool HideEmulator => true;

        /// <summary>
        /// This handles batched network-status events for the session. The return value tells
        /// whether later skippable handlers should be skipped.
        /// </summary>
        public override bool DeleteStore(IEnumerable<object> eventDatas, QuerySession session)
        {
            // This handler always returns false, so it never cancels processing of later runs.
            session.SearchMemoryAndPublishAssistant(
                eventDatas.OfType<NetworkStatusEventArgs<Address>>()
                );
            return false;
        }
    }

    /// <summary>
    /// Собирает события доменов и маршрутизации в пакеты и передаёт их
    /// соответствующим обработчикам сессии запроса.
    /// </summary>
    internal sealed class MemoryCollectionConditionSet : DisposableObject
    {
        /// <summary>
        /// Накапливает события доменов, данные которых требуется обработать.
        /// </summary>
        private Batcher<object> domainEventsBatcher;
        /// <summary>
        /// Накапливает события маршрутизации, данные которых требуется обработать.
        /// </summary>
        private Batcher<object> routeEventsBatcher;

        /// <summary>
        /// Обработчики событий доменов.
        /// </summary>
        private readonly List<FunctionSiteConditionSet> domainConditionSets;
        /// <summary>
        /// Обработчики событий маршрутизации.
        /// </summary>
        private readonly List<FunctionSiteConditionSet> routeConditionSets;

        /// <summary>
        /// Сессия записываемого запроса.
        /// </summary>
        private QuerySession session;

        /// <summary>
        /// Инициализирует экземпляр.
        /// </summary>
        /// <param name="session">Сессия записываемого запроса.</param>
        public MemoryCollectionConditionSet(QuerySession session)
        {
            Session = session;

            // List order matters, because Find picks the first handler that accepts a type. A
            // handler added later for an already-claimed type would never be reached.
            domainConditionSets =
                new List<FunctionSiteConditionSet>
            {
                new NameChangedConditionSet()
                , new NetworkStatusConditionSet()
                , new DatabaseConverterConditionSet()
            };
            routeConditionSets =
                new List<FunctionSiteConditionSet>
            {
                new ActivityEventArgsConditionSet()
                , new MethodResolverConditionSet()
            };

            // The domain batcher gets 1000 and the route batcher 50, so the two streams are
            // flushed on separate schedules. Domain and route events are never mixed in one batch.
            domainEventsBatcher = new Batcher<object>("QuerySessionMaintainer.Domains", null, ProcessDomainEvents, 1000);
            routeEventsBatcher = new Batcher<object>("QuerySessionMaintainer.Routes", null, ProcessRouteEvents, 50);

            // Подписываемся на события менеджера доменов.
            SubscribeToContextEvents(Session?.Context);
        }

        /// <summary>
        /// Получает, сессию записываемого запроса.
        /// </summary>
        public QuerySession Session
        {
            get { return session; }
            private set { session = value; }
        }

        /// <summary>
        /// Подписывает данный объект на события, предоставляемые указанным
        /// контекстом сессии.
        /// </summary>
        /// <param name="context">Контекст сессии, события которого нужно
        /// обрабатывать.</param>
        private void SubscribeToContextEvents(ISessionContext context)
        {
            var routingContext = context?.RoutingContext;
            // With no session, context or routing context, nothing is subscribed; the unsubscribe
            // path then returns early in the same way.
            if (routingContext == null) return;

            var domainsManager = routingContext.NetManager.Domains;
            domainsManager.DomainRegistered += DomainsManagerOnDomainRegistered;
            domainsManager.DomainUnregistered += DomainsManagerOnDomainUnregistered;
            domainsManager.DomainNetworkStatusChanged += DomainsManagerOnDomainNetworkStatusChanged;
            domainsManager.DomainNameChanged += DomainsManagerOnDomainNameChanged;
            domainsManager.DomainLayersChanged += DomainsManagerOnDomainLayersChanged;
            domainsManager.DomainGroupChanged += DomainsManagerOnDomainGroupChanged;

            var routingServer = routingContext.RoutingServer;
            routingServer.RouteMade += RoutingServerOnRouteMade;
            routingServer.RouteUnmade += RoutingServerOnRouteUnmade;
        }

        /// <summary>
        /// Отписывает данный объект от событий, предоставляемых указанным
        /// контекстом сессии.
        /// </summary>
        /// <param name="context">Контекст сессии, события которого нужно
        /// обрабатывать.</param>
        private void UnsubscribeFromContextEvents(ISessionContext context)
        {
            var routingContext = context?.RoutingContext;
            if (routingContext == null) return;

            var domainsManager = routingContext.NetManager.Domains;
            domainsManager.DomainRegistered -= DomainsManagerOnDomainRegistered;
            domainsManager.DomainUnregistered -= DomainsManagerOnDomainUnregistered;
            domainsManager.DomainNetworkStatusChanged -= DomainsManagerOnDomainNetworkStatusChanged;
            domainsManager.DomainNameChanged -= DomainsManagerOnDomainNameChanged;
            domainsManager.DomainLayersChanged -= DomainsManagerOnDomainLayersChanged;
            domainsManager.DomainGroupChanged -= DomainsManagerOnDomainGroupChanged;

            var routingServer = routingContext.RoutingServer;
            routingServer.RouteMade -= RoutingServerOnRouteMade;
            routingServer.RouteUnmade -= RoutingServerOnRouteUnmade;
        }

        /// <summary>
        /// Обрабатывает событие обнаружения нового домена менеджером доменов.
        /// </summary>
        /// <param name="sender">Менеджер доменов.</param>
        /// <param name="e">Данные события.</param>
        private void DomainsManagerOnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            // Registration, unregistration, layer and group changes are queued as RefreshEventType
            // values rather than as their event args. They form runs of one enum type, which
            // DatabaseConverterConditionSet is expected to claim; the event data itself is
            // discarded.
            domainEventsBatcher?.AddData(
                DatabaseConverterConditionSet.RefreshEventType.DomainRegistered
                );
        }
        /// <summary>
        /// Обрабатывает событие потери данных об обнаруженном домене менеджером доменов.
        /// </summary>
        /// <param name="sender">Менеджер доменов.</param>
        /// <param name="e">Данные события.</param>
        private void DomainsManagerOnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            domainEventsBatcher?.AddData(
                DatabaseConverterConditionSet.RefreshEventType.DomainUnregistered
                );
        }
        /// <summary>
        /// Обрабатывает событие изменения состояния сети об обнаруженном домене менеджером доменов.
        /// </summary>
        /// <param name="sender">Менеджер доменов.</param>
        /// <param name="e">Данные события, помещаемые в очередь на обработку.</param>
        private void DomainsManagerOnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e)
        {
            // Unlike the refresh events, the full event args are queued here, since the handler
            // needs the per-domain data.
            domainEventsBatcher?.AddData(
                e
                );
        }
        /// <summary>
        /// Обрабатывает событие изменения имени об обнаруженном домене менеджером доменов.
        /// </summary>
        /// <param name="sender">Менеджер доменов.</param>
        /// <param name="e">Данные события, помещаемые в очередь на обработку.</param>
        private void DomainsManagerOnDomainNameChanged(object sender, NameChangedEventArgs<Address> e)
        {
            domainEventsBatcher?.AddData(
                e
                );
        }
        /// <summary>
        /// Обрабатывает событие изменения данных об уровнях об обнаруженном домене менеджером доменов.
        /// </summary>
        /// <param name="sender">Менеджер доменов.</param>
        /// <param name="e">Данные события.</param>
        private void DomainsManagerOnDomainLayersChanged(object sender, LayersEventArgs<Address> e)
        {
            domainEventsBatcher?.AddData(
                DatabaseConverterConditionSet.RefreshEventType.DomainLayersChanged
                );
        }
        /// <summary>
        /// Обрабатывает событие изменения данных о группе об обнаруженном домене менеджером доменов.
        /// </summary>
        /// <param name="sender">Менеджер доменов.</param>
        /// <param name="e">Данные события.</param>
        private void DomainsManagerOnDomainGroupChanged(object sender, DomainGroupingEventArgs e)
        {
            domainEventsBatcher?.AddData(
                DatabaseConverterConditionSet.RefreshEventType.DomainGroupChanged
                );
        }

        /// <summary>
        /// Обрабатывает событие установки маршрута сервером маршрутизации.
        /// </summary>
        /// <param name="sender">Локальный сервер маршрутизации.</param>
        /// <param name="e">Данные события с установленным маршрутом.</param>
        private void RoutingServerOnRouteMade(object sender, RouteEventArgs e)
        {
            // Each route event is wrapped in a new object whose type picks the handler. Made and
            // unmade routes therefore never merge into one run, even when they are adjacent.
            routeEventsBatcher?.AddData(
                new ActivityEventArgsConditionSet.DeviceInfoConditionSet(e.Route)
                );
        }
        /// <summary>
        /// Обрабатывает событие разрыва маршрута сервером маршрутизации.
        /// </summary>
        /// <param name="sender">Локальный сервер маршрутизации.</param>
        /// <param name="e">Данные события с разорванным маршрутом.</param>
        private void RoutingServerOnRouteUnmade(object sender, RouteEventArgs e)
        {
            routeEventsBatcher?.AddData(
                new MethodResolverConditionSet.ActivityConditionSet(e.Route)
                );
        }

        /// <summary>
        /// Передаёт накопленные данные подходящим обработчикам.
        /// </summary>
        /// <param name="datas">Накопленные данные событий.</param>
        /// <param name="conditionSets">Обработчики, которым передаются данные.</param>
        private void ProcessData(object[] datas, List<FunctionSiteConditionSet> conditionSets)
        {
            // Получаем сессию запроса.
            var session = Session;
            // Если сессия отсутствует или не готова, ничего не делаем.
            if (session?.ListTeltanexAndPublishAssistant != true) return;

            int nIndex = 0;
            bool abortFurtherComponents = false;
            // Each pass takes the longest run of consecutive items of one runtime type, so order
            // between runs is kept; for example, types A, A, B, A give three runs: [0..2), [2..3)
            // and [3..4).
            while (nIndex < datas.Length)
            {
                var comparationComponent = new TypeMatcher
                {
                    DataType = datas[nIndex].GetType()
                };

                int nNextIndex = nIndex + 1;
                while (nNextIndex < datas.Length)
                {
                    if (datas[nNextIndex].GetType() != comparationComponent.DataType)
                    {
                        break;
                    }
                    nNextIndex++;
                }

                // Only the first handler in list order whose PublishAssistant accepts the run's
                // type gets the run; a run with no matching handler is dropped without processing.
                var dataSetProcessor = conditionSets.Find(
                    comparationComponent.Matches
                    );
                // Выполняем обработку, если обработчик найден и либо дальнейшая обработка
                // не отменена, либо обработчик не допускает пропуска.
                if (dataSetProcessor != null && (!abortFurtherComponents || !dataSetProcessor.HideEmulator))
                {
                    // Выделяем данные одного типа.
                    var datasSegment = new ArraySegment<object>(datas, nIndex, nNextIndex - nIndex);
                    // Обрабатываем данные.
                    abortFurtherComponents |= dataSetProcessor.DeleteStore(datasSegment, session);
                }

                nIndex = nNextIndex;
            }
        }


        /// <summary>
        /// Освобождает занятые ресурсы.
        /// </summary>
        /// <param name="canDisposeManagedResources">Значение <see langword="true"/>, если
        /// управляемые ресурсы так же следует освободить; значение <see langword="false"/> в
        /// противном случае.</param>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // The batchers are disposed and cleared first, so handlers racing with disposal
                // see null and stop queuing through the ?. calls.
                if (canDisposeManagedResources)
                {
                    if (domainEventsBatcher != null)
                    {
                        domainEventsBatcher.Dispose();
                        domainEventsBatcher = null;
                    }

                    if (routeEventsBatcher != null)
                    {
                        routeEventsBatcher.Dispose();
                        routeEventsBatcher = null;
                    }
                }

                // Отменяем привязки ко всем событиям.
                UnsubscribeFromContextEvents(Session?.Context);
                Session = null;
            }
            finally
            {
                // The base class is disposed in finally so that it runs even if unsubscribing
                // throws.
                base.Dispose(canDisposeManagedResources);
            }
        }

        /// <summary>
        /// Обрабатывает накопленные данные событий доменов.
        /// </summary>
        /// <param name="datas">Данные событий доменов.</param>
        private void ProcessDomainEvents(object[] datas)
        {
            ProcessData(
                datas,
                domainConditionSets
                );
        }
        /// <summary>
        /// Обрабатывает накопленные данные событий маршрутизации.
        /// </summary>
        /// <param name="datas">Данные событий маршрутизации.</param>
        private void ProcessRouteEvents(object[] datas)
        {
            ProcessData(
                datas,
                routeConditionSets
                );
        }
        /// <summary>
        /// The matcher captures a run's type so that its Matches method can be passed to List.Find
        /// as a predicate.
        /// </summary>
        private sealed class TypeMatcher
        {
            public Type DataType;

            internal bool Matches(FunctionSiteConditionSet conditionSet)
            {
                return conditionSet.PublishAssistant(DataType);
            }
        }
    }
}
