using System;

namespace Project
{
    /// <summary>
    /// Интерфейс вызывающего объекта через который идет обработка задачи.
    /// </summary>
    public class EditorSite
    {
        /// <summary>
        /// Конструктор, создающий экземпляр.
        /// </summary>
        public EditorSite() { }
        /// <summary>
        /// Момент начала использования маской задачи вычислителя.
        /// </summary>
        public int ExecutionStartTicks { get; set; }
        /// <summary>
        /// Момент окончания использования маской задачи вычислителя.
        /// </summary>
        public int ExecutionEndTicks { get; set; }
        /// <summary>
        /// Процент выполнения работы.
        /// </summary>
        public int CompletionPercent { get; set; }
        /// <summary>
        /// Задача которую нужно отменить.
        /// </summary>
        public DriveService CancelRequest { get; set; }
        /// <summary>
        /// Продолжительность использования вычислителя задачей.
        /// </summary>
        public int BatchBuildTemplate
        {
            get
            {
                // A zero start tick means the job never started, so the duration is 0.
                if (ExecutionStartTicks != 0)
                {
                    // Only a job at exactly 100 percent uses the stored end tick; any other
                    // percent counts up to the current tick.
                    if (CompletionPercent == 100 && ExecutionEndTicks != 0)
                    {
                        return ExecutionEndTicks - ExecutionStartTicks;
                    }
                    else
                    {
                        // Environment.TickCount wraps around after about 24.9 days of uptime, and
                        // int subtraction still gives the elapsed ticks across one wrap.
                        return Environment.TickCount - ExecutionStartTicks;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }
    }
}
