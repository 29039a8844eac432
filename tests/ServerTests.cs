/*
 * Checks the server's routing against the recording wrapper in TestServer: welcome and CORS
 * headers, stop and restart, unknown routes, and method checks. It also checks how each API route
 * turns its query and json body into the data string handed to the host, and which parameters give
 * a 400 when missing.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using ObdeNix.ALPR.WebServer.Base;
using ObdeNix.Common.Base;
using ObdeNix.WebServer.Core;
using Xunit;

namespace ObdeNix.ALPR.WebServer.Tests
{
    public class ServerTests
    {
        [Fact]
        public void ServerWelcomesWithCorsReportsPathsAndRestarts()
        {
            // NewClientRequest is a static event, so this handler stays attached for the rest of
            // the run and only collects paths.
            var paths = new List<string>();
            SimpleHttpServer.NewClientRequest += (sender, path) => paths.Add(path);

            var response = TestServer.Send("GET", "/");

            Assert.Equal("Welcome to http://vendor.example", response.Text());
            // Every answer is expected to carry an Access-Control-Allow-Origin header of *.
            Assert.Equal("*", string.Join(",", response.Headers.GetValues("Access-Control-Allow-Origin")));
            Assert.Contains("/", paths);
            Assert.EndsWith(":" + TestServer.Port, MyHttpServer.Instance.GetWebServerAddress());

            MyHttpServer.Instance.Stop();
            // With the server stopped, the connection fails, and .Result surfaces it as an
            // exception.
            Assert.ThrowsAny<System.Exception>(() => TestServer.Send("GET", "/"));
            // Restarted on the same port with a null wrapper. The next call still expects
            // GET_CAMERAS as its message, as the recording wrapper returns.
            MyHttpServer.Instance.Start(TestServer.Port, null);
            Assert.Equal("GET_CAMERAS", TestServer.Send("POST", "/api/cameras").Api().Message);
        }

        [Fact]
        public void UnknownRouteIsNotFound()
        {
            Assert.Equal(HttpStatusCode.NotFound, TestServer.Send("GET", "/api/nothing").StatusCode);
        }

        [Fact]
        public void CamerasMergeJsonBodyWithQuery()
        {
            // The query and the body both carry name. The merged data keeps site from the query
            // and name from the body, so the body wins a clash.
            var answer = TestServer.Send("POST", "/api/cameras?site=1&name=query", "{\"name\":\"body\"}").Api();

            Assert.True(answer.Success);
            Assert.Equal(WRAPPER_MESSAGE_ENUM.GET_CAMERAS, TestServer.LastMessage);
            var data = JsonConvert2.DeserializeObject<Dictionary<string, string>>(TestServer.LastData);
            Assert.Equal("1", data["site"]);
            Assert.Equal("body", data["name"]);
            // The recording wrapper returns the data as Data, so the answer echoes the exact
            // string handed on.
            Assert.Equal(TestServer.LastData, (string)answer.Data);

            // A charset after the media type must still be read as json.
            TestServer.Send("POST", "/api/cameras", "{\"name\":\"utf8\"}", "application/json; charset=utf-8");
            Assert.Equal("utf8", JsonConvert2.DeserializeObject<Dictionary<string, string>>(TestServer.LastData)["name"]);
        }

        [Fact]
        public void PostOnlyRouteRefusesGet()
        {
            // A POST-only route answers GET with 405, not 404.
            Assert.Equal(HttpStatusCode.MethodNotAllowed, TestServer.Send("GET", "/api/cameras").StatusCode);
        }

        [Fact]
        public void RecordDatasAndDayRecordsGoToHost()
        {
            // Query parameters alone become the data dictionary, with values kept as strings.
            Assert.True(TestServer.Send("POST", "/api/record-datas?camId=2&timeStart=10&timeEnd=20").Api().Success);
            Assert.Equal(WRAPPER_MESSAGE_ENUM.GET_RECORD_DATAS, TestServer.LastMessage);
            Assert.Equal("20", JsonConvert2.DeserializeObject<Dictionary<string, string>>(TestServer.LastData)["timeEnd"]);

            Assert.True(TestServer.Send("POST", "/api/day-records?cameraIds=1,2").Api().Success);
            Assert.Equal(WRAPPER_MESSAGE_ENUM.GET_DAY_RECORD_DATAS, TestServer.LastMessage);
        }

        /// <summary>
        /// Each case leaves out one required parameter. The answer is 400 with a plain-text message
        /// naming it.
        /// </summary>
        [Theory]
        [InlineData("/api/record-datas?timeStart=10&timeEnd=20", "camId is required")]
        [InlineData("/api/record-datas?camId=2&timeEnd=20", "timeStart is required")]
        [InlineData("/api/record-datas?camId=2&timeStart=10", "timeEnd is required")]
        [InlineData("/api/day-records", "cameraIds is required")]
        public void MissingParameterIsBadRequest(string pathAndQuery, string message)
        {
            var response = TestServer.Send("POST", pathAndQuery);

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal(message, response.Text());
        }

        [Theory]
        [InlineData("/api/bookmarks", WRAPPER_MESSAGE_ENUM.GET_BOOKMARKS)]
        [InlineData("/api/save-bookmark", WRAPPER_MESSAGE_ENUM.SAVE_BOOKMARK)]
        [InlineData("/api/delete-bookmark", WRAPPER_MESSAGE_ENUM.DELETE_BOOKMARK)]
        public void BookmarksGoToHost(string path, WRAPPER_MESSAGE_ENUM message)
        {
            var answer = TestServer.Send("POST", path, "{\"id\":\"5\"}").Api();

            Assert.Equal(message.ToString(), answer.Message);
            // Bookmark bodies reach the host as the exact string sent, not rebuilt json.
            Assert.Equal("{\"id\":\"5\"}", TestServer.LastData);
        }

        [Fact]
        public void MasterRoutesGoToHost()
        {
            // This route answers plain Ok text after telling the host, while /master/setting
            // answers with an APIResponse in json.
            Assert.Equal("Ok", TestServer.Send("GET", "/master/resurrected").Text());
            Assert.Equal(WRAPPER_MESSAGE_ENUM.MASTER_RESURRECTED, TestServer.LastMessage);

            Assert.Equal("MASTER_SYNC_SETTING", TestServer.Send("GET", "/master/setting").Api().Message);
        }
    }
}
