/*
 * Checks /api/visit-history against a fresh SQLite file. The repository's static connection string
 * is pointed at a temporary database that starts absent, rows are inserted around both bounds, and
 * the test checks which rows come back and in what order. It also checks the 400 answers when a
 * bound is missing.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Data.Sqlite;
using ObdeNix.ALPR.Repository.Base;
using ObdeNix.ALPR.Repository.Repositories;
using ObdeNix.Common.Base;
using Xunit;

namespace ObdeNix.ALPR.WebServer.Tests
{
    public class VisitHistoryTests
    {
        [Fact]
        public void VisitsInRangeComeNewestFirst()
        {
            var dbFile = Path.GetTempFileName();
            // Only the unused name is kept. The file is removed so the first search meets no
            // database and must create the table itself.
            File.Delete(dbFile);
            // Static, so this database stays in use for the rest of the run.
            VisitCustomerRepository.ConnectionString = "Data Source=" + dbFile;
            // fromTime is a date alone, so midnight. %20 encodes the space in the full toTime.
            var route = "/api/visit-history?fromTime=2026-12-01&toTime=2026-12-10%2000:00:00";
            Assert.Equal("[]", TestServer.Send("GET", route).Text());

            using (var connection = new SqliteConnection(VisitCustomerRepository.ConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // A1 is one second before the start, B2 is on the start, C3 is on the end, D4 is
                // one second after the end, and E5 is in between.
                command.CommandText = "INSERT INTO VisitCustomer (PlateNumber, VisitTime, ImagePath) VALUES "
                    + "('A1', '2026-11-30 23:59:59', NULL), ('B2', '2026-12-01 00:00:00', 'x_images/b.jpg'), "
                    + "('C3', '2026-12-10 00:00:00', NULL), ('D4', '2026-12-10 00:00:01', NULL), ('E5', '2026-12-05 12:00:00', NULL)";
                command.ExecuteNonQuery();
            }

            var visits = TestServer.Send("GET", route).Text();

            var rows = JsonConvert2.DeserializeObject<VisitCustomer[]>(visits);
            // Both bounds are inclusive, so C3, E5 and B2 come back, newest first.
            Assert.Equal(new[] { "C3", "E5", "B2" }, Array.ConvertAll(rows, row => row.PlateNumber));
            Assert.Equal("x_images/b.jpg", rows[2].ImagePath);
        }

        [Theory]
        [InlineData("?toTime=2026-12-10", "fromTime is required")]
        [InlineData("?fromTime=2026-12-01", "toTime is required")]
        public void MissingTimeIsBadRequest(string query, string message)
        {
            var response = TestServer.Send("GET", "/api/visit-history" + query);

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal(message, response.Text());
        }
    }
}
