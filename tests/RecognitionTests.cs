using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using ObdeNix.ALPR.WebServer.Base;
using Xunit;

namespace ObdeNix.ALPR.WebServer.Tests
{
    public class RecognitionTests
    {
        [Fact]
        public void PictureSentIsSavedAndHandedToHost()
        {
            string base64;
            using (var bitmap = new Bitmap(30, 20))
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Jpeg);
                base64 = Convert.ToBase64String(ms.ToArray());
            }

            var answer = TestServer.Send("POST", "/api/recognition", "{\"base64Data\":\"" + base64 + "\"}").Api();

            Assert.True(answer.Success);
            Assert.Equal(WRAPPER_MESSAGE_ENUM.RECOGNITION, TestServer.LastMessage);
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "recognition.jpg"), TestServer.LastData);
            using (var saved = Image.FromFile(TestServer.LastData))
            {
                Assert.Equal(new Size(30, 20), saved.Size);
            }
        }

        [Fact]
        public void NoPictureIsBadRequest()
        {
            Assert.Equal(HttpStatusCode.BadRequest, TestServer.Send("POST", "/api/recognition", "{}").StatusCode);
        }

        [Fact]
        public void PictureThatCannotBeDecodedIsNoSuccess()
        {
            var answer = TestServer.Send("POST", "/api/recognition", "{\"base64Data\":\"AAAA\"}").Api();

            Assert.False(answer.Success);
            Assert.False(string.IsNullOrEmpty(answer.Message));
        }
    }
}
