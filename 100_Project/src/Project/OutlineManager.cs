namespace Project
{
    /// <summary>
    /// Представляет ссылку для отправки ответа вызывающей стороне.
    /// </summary>
    public class OutlineManager
    {
        /// <summary>
        /// Создает экземпляр с заданными свойствами.
        /// </summary>
        /// <param name="jobId">Идентификатор задания.</param>          
        /// <param name="userDescription">Контекст вызова.</param> 
        /// <param name="sessionId">Идентификатор сессии.</param> 
        /// <param name="messageIndex">Индекс отправляемого сообщения.</param> 
        public OutlineManager(int jobId, string userDescription, int sessionId, int messageIndex)
        {
            // Stores the call identity; the job id, session id and message index are kept as
            // given, with no range check.
            JobId = jobId;
            // A null description becomes "Unknown", so ToString never prints an empty pair of
            // quotes for a missing caller.
            UserDescription = userDescription ?? "Unknown";
            // The session id is kept as the first part of the call number, e.g. session 7 and
            // message 3 give "7.3".
            HierarchyPosition = sessionId;
            ChildIndex = messageIndex;
        }
        /// <summary>
        /// Идентификатор задания.
        /// </summary>
        public int JobId { get; private set; }
        /// <summary>
        /// Идентификатор сессии, в которую вошел клиент.
        /// </summary>
        public int HierarchyPosition { get; private set; }
        /// <summary>
        /// Индекс отправняемого сообщения.
        /// </summary>
        public int ChildIndex { get; private set; }
        /// <summary>
        /// Строка, описывающая пользователя с заданным идентификатором.
        /// </summary>
        public string UserDescription { get; private set; }
        /// <summary>
        /// Номер вызова.
        /// </summary>
        public string BatchBuildTemplate => $"{HierarchyPosition}.{ChildIndex}";
        /// <summary>
        /// Строковое представление экземпляра. 
        /// </summary>
        /// <returns>Строковое представление экземпляра.</returns>
        public override string ToString() => $"{JobId}:{BatchBuildTemplate} '{UserDescription}'";
    }
}
