/*
 * Holds one historical telemetry point (a time and a value) and parses time text with
 * Convert.ToDateTime under the current culture.
 */
using System;

namespace NorbeTra.Net
{
    /// <summary>
    /// 历史遥测数据点
    /// </summary>
    public class ycpModel
    {
        public DateTime Time { get; set; }
        public double Value { get; set; }

        /// <summary>
        /// 时间文本转DateTime
        /// </summary>
        public DateTime Timeconvert(string time)
        {
            return Convert.ToDateTime(time);
        }
    }
}
