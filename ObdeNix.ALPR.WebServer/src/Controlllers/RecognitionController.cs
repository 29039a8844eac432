/*
 * Accepts an image by POST, writes it to a fixed recognition.jpg in the application directory, and
 * asks the host through MyHttpServer.WrapperFunc with RECOGNITION to process that file path. The
 * image arrives either as base64 text in base64Data or as raw bytes carried as text in imgData;
 * base64Data wins when both are present. Decoding, saving and the WrapperFunc call all run under
 * one lock because every request writes the same file. Any failure inside that block becomes a
 * failed APIResponse returned as JSON.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using ObdeNix.ALPR.WebServer.Base;
using ObdeNix.Common.Base;
using ObdeNix.Common.Helpers;
using ObdeNix.WebServer.Core;
using ObdeNix.WebServer.Core.Base;
using ObdeNix.WebServer.Core.Controlllers;

namespace ObdeNix.ALPR.WebServer.Controlllers
{
    class RecognitionController : BaseController
    {
        private static RecognitionController _instance;

        /// <summary>
        /// Serializes requests so that one request's image is not overwritten before the host call
        /// using it returns, because WrapperFunc runs inside the lock.
        /// </summary>
        private object _lockCS = new object();

        public FQHttpResponse Recognition(HttpListenerContext context)
        {
            if (context.Request.HttpMethod == "POST")
            {
                return LicensePlateRecognitionProc(context);
            }
            else
            {
                return FQHttpResponse.MethodNotAllowed();
            }
        }

        private FQHttpResponse LicensePlateRecognitionProc(HttpListenerContext context)
        {
            var paramsInfo = GetRequestData(context);

            if (!paramsInfo.ContainsKey("base64Data") && !paramsInfo.ContainsKey("imgData"))
            {
                // The message asks the caller to send base64Data (base64) or imgData (bytes).
                return FQHttpResponse.BadRequest("Vui lòng truyền base64Data(base64) hoặc imgData(byte)");
            }

            APIResponse ret = null;

            try
            {
                lock (_lockCS)
                {
                    // ISO-8859-1 maps each character 0–255 to the byte of the same value, so
                    // imgData text turns back into its raw bytes one per character.
                    byte[] imgByte = paramsInfo.ContainsKey("base64Data") ? Convert.FromBase64String(paramsInfo["base64Data"]) : Encoding.GetEncoding("ISO-8859-1").GetBytes(paramsInfo["imgData"]);

                    using (MemoryStream ms = new MemoryStream(imgByte, 0, imgByte.Length))
                    {
                        // Loading through System.Drawing makes data that is not a readable image
                        // throw into the catch before the host is called.
                        using (System.Drawing.Image image = System.Drawing.Image.FromStream(ms))
                        {
                            image.Save(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "recognition.jpg"));
                        }
                    }

                    string imgPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "recognition.jpg");

                    if (MyHttpServer.Instance.WrapperFunc != null)
                    {
                        // Unlike the other message kinds, the payload here is a file path, not
                        // JSON.
                        ret = MyHttpServer.Instance.WrapperFunc.Invoke(WRAPPER_MESSAGE_ENUM.RECOGNITION, imgPath);
                    }
                    else
                    {
                        ret = new APIResponse(false, "RecognitionFunc is null");
                    }
                }
            }
            catch (Exception ex)
            {
                ret = new APIResponse(false, ex.Message);
            }

            return FQHttpResponse.Json(ret);
        }

        public static RecognitionController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RecognitionController();
                }
                return _instance;
            }
        }
    }
}
