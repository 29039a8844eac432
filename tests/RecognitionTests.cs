/*
 * Posts pictures to /api/recognition and checks that the server saves them as recognition.jpg in
 * the base directory and hands that path to the host. Both accepted body forms are sent, along
 * with an empty body and a value that is not a picture.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using ObdeNix.ALPR.WebServer.Base;
using Xunit;

namespace ObdeNix.ALPR.WebServer.Tests
{
    public class RecognitionTests
    {
        [Fact]
        public void PictureSentIsSavedAndHandedToHost()
        {
            byte[] jpeg;
            using (var bitmap = new Bitmap(30, 20))
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Jpeg);
                jpeg = ms.ToArray();
            }
            var base64 = Convert.ToBase64String(jpeg);

            // The picture travels as base64 text in the base64Data field.
            var answer = TestServer.Send("POST", "/api/recognition", "{\"base64Data\":\"" + base64 + "\"}").Api();

            Assert.True(answer.Success);
            Assert.Equal(WRAPPER_MESSAGE_ENUM.RECOGNITION, TestServer.LastMessage);
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "recognition.jpg"), TestServer.LastData);
            // Reloading the saved file shows it is a readable image of the sent size, 30x20.
            using (var saved = Image.FromFile(TestServer.LastData))
            {
                Assert.Equal(new Size(30, 20), saved.Size);
            }

            var imgData = JsonConvert.SerializeObject(new { imgData = new string(jpeg.Select(b => (char)b).ToArray()) }, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
            Assert.True(TestServer.Send("POST", "/api/recognition", imgData).Api().Success);
        }

        [Fact]
        public void NoPictureIsBadRequest()
        {
            // A body with neither field is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, TestServer.Send("POST", "/api/recognition", "{}").StatusCode);
        }

        [Fact]
        public void PictureThatCannotBeDecodedIsNoSuccess()
        {
            // This value does not form a picture. The server answers with Success false and a
            // message rather than an HTTP error.
            var answer = TestServer.Send("POST", "/api/recognition", "{\"base64Data\":\"AAAA\"}").Api();

            Assert.False(answer.Success);
            Assert.False(string.IsNullOrEmpty(answer.Message));
        }
    }
}
