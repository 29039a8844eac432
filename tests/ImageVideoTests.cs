/*
 * Drives the running test server over HTTP to check that stored images and videos come back
 * through the short paths WebServerHelper builds. Images are checked for local files, missing
 * files with and without a placeholder, and a file fetched over FTP. Videos are checked for whole
 * files, byte ranges, missing files and paths outside the store. Files are written under
 * WebServerHelper.BaseDirectory before each request, so the server finds them in its own store.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading;
using ObdeNix.ALPR.WebServer.Helpers;
using ObdeNix.Common.Controllers;
using Xunit;

namespace ObdeNix.ALPR.WebServer.Tests
{
    public class ImageVideoTests
    {
        /// <summary>
        /// Writes a blank 40x30 JPEG under the base directory and returns its absolute path.
        /// </summary>
        private static string StoreFile(string dir, string name)
        {
            var fileName = Path.Combine(WebServerHelper.BaseDirectory, dir, name);
            // Bitmap.Save does not create folders, so the directory is made first.
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            using (var bitmap = new Bitmap(40, 30))
            {
                bitmap.Save(fileName, ImageFormat.Jpeg);
            }
            return fileName;
        }

        [Fact]
        public void LocalImageIsServedByItsShortPath()
        {
            var fileName = StoreFile("images/2026", "local.jpg");
            var shortPath = WebServerHelper.GetShortLocalImagePath(fileName);

            // Only the path part of the route URL is sent, so the request reaches the test
            // server's port whatever host and port that URL names.
            var response = TestServer.Send("GET", new Uri(Route.GetImageRouteUrl(shortPath)).AbsolutePath);

            Assert.Equal(File.ReadAllBytes(fileName), response.Content.ReadAsByteArrayAsync().Result);
            Assert.Equal("image/jpeg", response.Content.Headers.ContentType.MediaType);
            Assert.NotNull(response.Content.Headers.LastModified);
        }

        [Fact]
        public void MissingImageIsNotFoundOrPlaceholder()
        {
            // Without a query the server answers 404; with default=1 it answers with the bytes of
            // its no-img.jpg instead.
            Assert.Equal(HttpStatusCode.NotFound, TestServer.Send("GET", "/img/x_images/none.jpg").StatusCode);

            var placeholder = TestServer.Send("GET", "/img/x_images/none.jpg?default=1").Content.ReadAsByteArrayAsync().Result;
            Assert.Equal(File.ReadAllBytes(Path.Combine(WebServerHelper.BaseDirectory, "WebServer.Images/no-img.jpg")), placeholder);
        }

        [Fact]
        public void FtpImageIsServed()
        {
            // A unique temporary folder keeps each run's FTP root apart. The image is copied into
            // an images subfolder so the relative path images/ftp.jpg resolves there.
            var ftpDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(ftpDir, "images"));
            File.Copy(StoreFile("images", "ftp.jpg"), Path.Combine(ftpDir, "images", "ftp.jpg"));
            var port = TestServer.FreePort();
            // Starts the pyftpdlib module as a separate FTP server on a free loopback port,
            // serving that folder.
            var ftpServer = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {port} -d {ftpDir}") { UseShellExecute = false });
            try
            {
                // The process starts asynchronously, so the test polls up to 100 times at 100 ms,
                // about ten seconds, until the port accepts a connection.
                for (var i = 0; i < 100 && !CanConnect(port); i++)
                {
                    Thread.Sleep(100);
                }
                // FTPController is a shared singleton, so this address stays set for any test that
                // runs later.
                FTPController.Instance.ServerAddress = "ftp://127.0.0.1:" + port;

                var response = TestServer.Send("GET", "/img/" + WebServerHelper.GetShortFTPImagePath("images/ftp.jpg"));

                Assert.Equal(File.ReadAllBytes(Path.Combine(ftpDir, "images", "ftp.jpg")), response.Content.ReadAsByteArrayAsync().Result);
            }
            finally
            {
                // Killed in finally, so the FTP process stops even when an assertion fails.
                ftpServer.Kill();
            }
        }

        /// <summary>
        /// The TcpClient constructor connects at once, and a SocketException means nothing listens
        /// on the port yet.
        /// </summary>
        private static bool CanConnect(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void VideoIsStreamedOrBadRequest()
        {
            var fileName = Path.Combine(WebServerHelper.BaseDirectory, "records", "cam1.mp4");
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            // 40000 bytes cycling through 0 to 255, so a range taken from the wrong offset fails
            // the comparison.
            File.WriteAllBytes(fileName, Enumerable.Range(0, 40000).Select(i => (byte)i).ToArray());

            var response = TestServer.Send("GET", "/video/" + WebServerHelper.GetShortLocalVideoPath(fileName));

            Assert.Equal(File.ReadAllBytes(fileName), response.Content.ReadAsByteArrayAsync().Result);
            Assert.Equal("bytes", string.Join(",", response.Headers.AcceptRanges));

            // A short path that names no stored video gives 400 with this exact text, not 404.
            var missing = TestServer.Send("GET", "/video/x_records/none.mp4");
            Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
            Assert.Equal("video file name not found", missing.Text());

            // Built by hand because Send cannot set a Range header.
            var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:" + TestServer.Port + "/video/x_records/cam1.mp4");
            // The range 100-199 includes both ends, so it is 100 bytes. The answer must be 206
            // with Content-Range "bytes 100-199/40000" and bytes 100 through 199.
            request.Headers.Range = new RangeHeaderValue(100, 199);
            var part = new HttpClient().SendAsync(request).Result;
            Assert.Equal(HttpStatusCode.PartialContent, part.StatusCode);
            Assert.Equal("bytes 100-199/40000", part.Content.Headers.ContentRange.ToString());
            Assert.Equal(File.ReadAllBytes(fileName).Skip(100).Take(100), part.Content.ReadAsByteArrayAsync().Result);

            // A real file outside the base directory. Both prefixed forms that name it are
            // expected to give 400.
            var outside = Path.GetTempFileName();
            Assert.Equal(HttpStatusCode.BadRequest, TestServer.Send("GET", "/video/x_" + outside).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, TestServer.Send("GET", "/video/ftp_" + outside).StatusCode);
        }

        [Fact]
        public void PathHelpersLeadBackToStoredFile()
        {
            var fileName = StoreFile("images/2026", "helper.jpg");
            var shortPath = WebServerHelper.GetShortLocalImagePath(fileName);

            Assert.Equal(fileName, WebServerHelper.GetAbsoluteFilePath(shortPath));
            // A short path naming no stored file maps to null.
            Assert.Null(WebServerHelper.GetAbsoluteFilePath("x_a.jpg"));
            string loadedFile;
            // The loader returns a disposable image and also reports the absolute file it read.
            using (var image = WebServerHelper.LoadLocalImageFromRelativePath(shortPath, out loadedFile))
            {
                Assert.Equal(new Size(40, 30), image.Size);
            }
            Assert.Equal(fileName, loadedFile);
        }
    }
}
