/*
 * Counts consecutive mouse clicks on the same spot and the same element. GetClickCount looks up a
 * per-position record in a shared dictionary, all under a lock. Each time it either extends the
 * record's running count or starts a new one at 1. It then prunes stale records and returns the
 * record's count. ClickInterval is the longest gap, in seconds, that still continues a sequence.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;

namespace ZalvaNex.Controls
{
    /// <summary>Mouse辅助类</summary>
    public static class MouseHelper
    {
        /// <summary>
        /// Sets the default gap to half a second, so a second click 0.3 s after the first counts as
        /// 2.
        /// </summary>
        static MouseHelper()
        {
            ClickInterval = .5;
        }

        /// <summary>
        /// Keyed by exact window-relative position, so a record is found only when the pointer has
        /// not moved at all between clicks.
        /// </summary>
        private static Dictionary<Point, MouseClickInfo> _clickInfos
            = new Dictionary<Point, MouseClickInfo>();

        /// <summary>
        /// 单击时间间隔(单位：秒)
        /// </summary>
        public static double ClickInterval { get; set; }

        /// <summary>
        /// 鼠标点击次数计数器
        /// </summary>
        /// <param name="e">事件参数</param>
        /// <returns>返回次数</returns>
        public static int GetClickCount(MouseEventArgs e)
        {
            // A null event or source yields 0, which callers can treat as "no click".
            if (e == null || e.OriginalSource == null)
                return 0;

            // GetPosition(null) measures relative to the root element, so clicks at the same
            // screen spot inside different nested controls share a key.
            Point p = e.GetPosition(null); DateTime dt = DateTime.Now; MouseClickInfo info = null;
            lock (_clickInfos)
            {
                // 存储所有的点击信息，快速检索看看有没有
                if (_clickInfos.ContainsKey(p))
                {
                    info = _clickInfos[p];
                    // 如果有，则看看上次点击时间与这次点击是否小于指定时间
                    TimeSpan ts = dt - info.ClickTime;
                    // Both conditions must hold. A quick click on a different element at the same
                    // spot restarts the count.
                    if ((ts.TotalSeconds < ClickInterval) && (e.OriginalSource == info.OriginalSource))
                    {
                        // 小于则累计点击次数
                        info.ClickCount++;
                        // Storing the new time makes each gap count from the previous click, not
                        // the first. Clicks at 0.0, 0.4 and 0.8 s therefore give 1, 2, 3.
                        info.ClickTime = dt;
                    }
                    else
                    {
                        // 大于，重置点击次数为1
                        info = new MouseClickInfo(p, dt, e.OriginalSource);
                        // Overwrites the stale record so its count restarts at 1.
                        _clickInfos[p] = info;
                    }
                }
                else
                {
                    // 如果没有，创建新实例，初始点击次数1
                    info = new MouseClickInfo(p, dt, e.OriginalSource);
                    _clickInfos.Add(info.Point, info);
                }

                // 顺便清理一下过时记录
                Clear();
                // Returned while still under the lock, after pruning, so the value reflects this
                // click.
                return info.ClickCount;
            }
        }

        /// <summary>
        /// 清理过时的点击记录
        /// </summary>
        private static void Clear()
        {
            var now = DateTime.Now;
            // Enumerates a copy of the values, because removing from the dictionary while
            // iterating it directly would throw.
            foreach (var info in new List<MouseClickInfo>(_clickInfos.Values))
            {
                // 记录超出最大有效时差，移除之
                if ((now - info.ClickTime).TotalMinutes > ClickInterval)
                    _clickInfos.Remove(info.Point);
            }
        }
    }

    /// <summary>
    /// 点击信息
    /// </summary>
    public class MouseClickInfo
    {
        /// <summary>
        /// 构造实例
        /// </summary>
        /// <param name="p">点击位置</param>
        /// <param name="d">点击时间</param>
        /// <param name="s">操作对象</param> 
        public MouseClickInfo(Point p, DateTime d, object s)
        {
            Point = p;
            ClickTime = d;
            OriginalSource = s;
            // Every new record represents one click.
            ClickCount = 1;
        }

        /// <summary>
        /// 点击位置
        /// </summary>
        public Point Point { get; set; }

        /// <summary>
        /// 点击时间
        /// </summary>
        public DateTime ClickTime { get; set; }

        /// <summary>
        /// 操作对象
        /// </summary>
        public object OriginalSource { get; set; }

        /// <summary>
        /// 计数
        /// </summary>
        public int ClickCount { get; set; }
    }
}
