using System;

namespace ObdeNix.ALPR.Repository.Base
{
    /// <summary>
    /// Search params of visit history
    /// </summary>
    public class SearchVisitCustHistoryParams
    {
        /// <summary>
        /// Both bounds are inclusive. They are compared as "yyyy-MM-dd HH:mm:ss" text, so one
        /// second is the finest step.
        /// </summary>
        public DateTime FromTime { get; set; }

        public DateTime ToTime { get; set; }
    }
}
