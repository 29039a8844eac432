using System;

namespace ObdeNix.ALPR.Repository.Base
{
    /// <summary>
    /// One visit of a vehicle
    /// </summary>
    public class VisitCustomer
    {
        public long Id { get; set; }

        public string PlateNumber { get; set; }

        /// <summary>
        /// This is parsed from stored text with no time zone, so Kind is Unspecified.
        /// </summary>
        public DateTime VisitTime { get; set; }

        /// <summary>
        /// Image short path, as /img/ takes it
        /// </summary>
        public string ImagePath { get; set; }
    }
}
