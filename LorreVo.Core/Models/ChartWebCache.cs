/*
 * Records, for a chart id, when it was cached and whether caching happened.
 */
using System;

namespace LorreVo.Core.Models
{
    public class ChartWebCache
    {
        public int Id { get; set; }
        public DateTime CacheDate { get; set; }
        public bool WasCached { get; set; }
    }
}
