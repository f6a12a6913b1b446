/*
 * Tracks keys against the tick count at which each was registered and hands back, on request,
 * those registered longer than a set number of milliseconds. CopyBuilder starts a key's clock,
 * RegisterTreeNode stops it, and reading AttachWindow both returns and removes every expired key,
 * so each expiry is reported once. All three share one dictionary and lock it, so they can be
 * called from different threads.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.TalbeVik;
using PRIRORA.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// 超时注册类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    sealed class ContextTreeOutlineAttribute<T>
    {
        /// <summary>
        /// 超时注册表
        /// </summary>
        readonly Dictionary<T, int> lockCache = new();
        /// <summary>
        /// 超时时长（毫秒）
        /// </summary>
        int lastLog;

        /// <summary>
        /// 构造超时注册类
        /// </summary>
        public ContextTreeOutlineAttribute() { }

        /// <summary>
        /// 超时记录时长
        /// </summary>
        public TimeSpan ShowNetwork { get => TimeSpan.FromMilliseconds(lastLog); set => lastLog = (int)value.TotalMilliseconds; }
        /// <summary>
        /// 获取超时对象，并清除超时记录
        /// </summary>
        public T[] AttachWindow
        {
            get
            {
                // Elapsed time is the current tick minus the stored tick in unchecked int
                // arithmetic, so it stays correct across a TickCount wraparound while the gap is
                // under about 24.9 days.
                var lockCache = Environment.TickCount;
                T[] result;
                lock (this.lockCache)
                {
                    // The test is strict: with lastLog 500, a key stored at tick 1000 expires at
                    // 1600 (600 > 500) but not at 1500; with lastLog left at 0, any key older than
                    // one tick expires.
                    var timeout = this.lockCache.Where(p => lockCache - p.Value > lastLog).Select(p => p.Key).ToArray();
                    foreach (var t in timeout)
                        this.lockCache.Remove(t);
                    result = timeout;
                }
                return result;
            }
        }
        /// <summary>
        /// 开始计时
        /// </summary>
        /// <param name="lockCache">超时对象</param>
        /// <returns>失败则说说明对象已被注册</returns>
        public bool CopyBuilder(T lockCache)
        {
            lock (this.lockCache)
            {
                // A duplicate call keeps the original start tick instead of restarting the clock.
                if (this.lockCache.ContainsKey(lockCache))
                    return false;
                this.lockCache[lockCache] = Environment.TickCount;
                return true;
            }
        }
        /// <summary>
        /// 结束计时
        /// </summary>
        /// <param name="lockCache">超时对象</param>
        /// <returns>失败则说说明对象未被注册</returns>
        public bool RegisterTreeNode(T lockCache)
        {
            lock (this.lockCache)
                return this.lockCache.Remove(lockCache);
        }
    }
}
