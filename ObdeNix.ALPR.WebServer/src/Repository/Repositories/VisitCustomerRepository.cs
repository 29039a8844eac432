/*
 * Reads vehicle visits from a SQLite database one page at a time, newest first, within a time
 * range. Each Search opens its own connection from the static ConnectionString and creates the
 * VisitCustomer table when it is absent. It then runs a parameterized query whose time bounds are
 * written in the same text layout the rows use, so that comparing text orders them as times. Each
 * row becomes a VisitCustomer, and its VisitTime is parsed back through Utils.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;
using ObdeNix.ALPR.Repository.Base;
using ObdeNix.Common.Helpers;

namespace ObdeNix.ALPR.Repository.Repositories
{
    /// <summary>
    /// Visit history, written by the ALPR application, read here
    /// </summary>
    public class VisitCustomerRepository
    {
        /// <summary>
        /// Fixed-width layout, so text order matches time order: "2026-11-30 23:59:59" sorts before
        /// "2026-12-01 00:00:00".
        /// </summary>
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Database connection string, set by the host
        /// </summary>
        public static string ConnectionString = "Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "alpr.db");

        /// <summary>
        /// Visits between FromTime and ToTime, newest first
        /// </summary>
        /// <param name="searchParams"></param>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public List<VisitCustomer> Search(SearchVisitCustHistoryParams searchParams, int offset, int limit)
        {
            var ret = new List<VisitCustomer>();
            using (var connection = new SqliteConnection(ConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // The table is created in the same command, so a database file that does not yet
                // exist gives an empty list instead of an error. BETWEEN includes both bounds.
                command.CommandText = "CREATE TABLE IF NOT EXISTS VisitCustomer (Id INTEGER PRIMARY KEY, PlateNumber TEXT, VisitTime TEXT NOT NULL, ImagePath TEXT);"
                    + "SELECT Id, PlateNumber, VisitTime, ImagePath FROM VisitCustomer WHERE VisitTime BETWEEN @fromTime AND @toTime ORDER BY VisitTime DESC LIMIT @limit OFFSET @offset";
                // A DateTime built from a date alone is midnight, so toTime 2026-12-10 keeps
                // 00:00:00 of that day but not 00:00:01.
                command.Parameters.AddWithValue("@fromTime", searchParams.FromTime.ToString(TimeFormat, CultureInfo.InvariantCulture));
                command.Parameters.AddWithValue("@toTime", searchParams.ToTime.ToString(TimeFormat, CultureInfo.InvariantCulture));
                command.Parameters.AddWithValue("@limit", limit);
                command.Parameters.AddWithValue("@offset", offset);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ret.Add(new VisitCustomer
                        {
                            Id = reader.GetInt64(0),
                            PlateNumber = reader.IsDBNull(1) ? null : reader.GetString(1),
                            VisitTime = Utils.ConvertStringToDateTime(reader.GetString(2)),
                            ImagePath = reader.IsDBNull(3) ? null : reader.GetString(3)
                        });
                    }
                }
            }
            return ret;
        }
    }
}
