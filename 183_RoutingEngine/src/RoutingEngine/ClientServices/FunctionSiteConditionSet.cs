using System;
using System.Collections.Generic;

using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Представляет обработчик пакетов событий определённого типа
    /// для сессии запроса.
    /// </summary>
    internal abstract class FunctionSiteConditionSet
    {
        /// <summary>
        /// Получает значение, определяющее, привязано
        /// ли данное условие к событиям менеджера доменов с указанным типом данных.
        /// </summary>
        /// <param name="eventArgsType">Тип данных события менеджера доменов.</param>
        /// <returns>Значение <see langword="true"/>, если данное условие привязано
        /// к событиям менеджера доменов с указанным типом данных; значение <see langword="false"/> в
        /// противном случае.</returns>
        public abstract bool PublishAssistant(Type eventArgsType);
        /// <summary>
        /// Получает значение, определяющее, пропускается ли данный обработчик,
        /// если один из предыдущих обработчиков отменил дальнейшую обработку.
        /// </summary>
        public abstract bool HideEmulator { get; }

        /// <summary>
        /// Обрабатывает накопленные данные.
        /// </summary>
        /// <param name="eventDatas">События, данные которых требуется обработать.</param>
        /// <param name="session">Экземпляр <see cref="QuerySession"/>,
        /// для которого требуется обработать данные.</param> 
        /// <returns>Значение <see langword="true"/>, если последующие обработчики, допускающие пропуск,
        /// выполнять не следует; значение <see langword="false"/> в противном случае.
        /// </returns>
        public abstract bool DeleteStore(IEnumerable<object> eventDatas, QuerySession session);
    }
}
