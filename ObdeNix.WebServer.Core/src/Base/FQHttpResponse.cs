using ObdeNix.Common.Base;
using System;
using System.Net;
using System.Text;

namespace ObdeNix.WebServer.Core.Base
{
    /// <summary>
    /// Holds a status, optional body bytes and header values. Any property a constructor or factory
    /// does not set stays null, including Data, ContentType and StatusDesc.
    /// </summary>
    public class FQHttpResponse
    {
        #region Property

        /// <summary>
        /// Data reponse
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Status code respone
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Status code description
        /// </summary>
        public string StatusDesc { get; set; }

        /// <summary>
        /// Data content type
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Header lastModified
        /// </summary>
        public string LastModifier { get; set; }

        /// <summary>
        /// Accept Ranges value
        /// </summary>
        public string AcceptRanges { get; set; }

        /// <summary>
        /// Use send little file to client
        /// </summary>
        public string FileName { get; set; }

        #endregion Property

        #region Init

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="statusDesc"></param>
        /// <param name="contentType"></param>
        /// <param name="data"></param>
        public FQHttpResponse(HttpStatusCode statusCode, string statusDesc, string contentType, byte[] data)
        {
            Data = data;
            StatusCode = statusCode;
            StatusDesc = statusDesc;
            ContentType = contentType;
        }

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="contentType"></param>
        /// <param name="data"></param>
        public FQHttpResponse(HttpStatusCode statusCode, string contentType, byte[] data)
        {
            Data = data;
            StatusCode = statusCode;
            ContentType = contentType;
        }

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="statusDesc"></param>
        public FQHttpResponse(HttpStatusCode statusCode, string statusDesc)
        {
            StatusCode = statusCode;
            StatusDesc = statusDesc;
        }

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="statusCode"></param>
        public FQHttpResponse(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="data"></param>
        /// <param name="contentType"></param>
        public FQHttpResponse(HttpStatusCode statusCode, byte[] data, string contentType)
        {
            // Same fields as the (statusCode, contentType, data) constructor but with the
            // arguments in a different order; the factories below use this order.
            Data = data;
            StatusCode = statusCode;
            ContentType = contentType;
        }

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="data"></param>
        public FQHttpResponse(HttpStatusCode statusCode, byte[] data)
        {
            Data = data;
            StatusCode = statusCode;
        }

        /// <summary>
        /// Init
        /// </summary>
        public FQHttpResponse()
        {

        }

        #endregion Init

        /// <summary>
        /// Response status ok
        /// </summary>
        /// <returns></returns>
        public static FQHttpResponse Ok()
        {
            return new FQHttpResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Response status ok with data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static FQHttpResponse Ok(string data)
        {
            // Encoding.UTF8.GetBytes throws on a null string, so a null argument fails here rather
            // than producing an empty body. No byte order mark is written.
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            // ContentType is left null here. A string argument binds to this overload rather than
            // Ok(object), so it is sent as is and is not serialized as JSON.
            return new FQHttpResponse(HttpStatusCode.OK, bytes);
        }

        /// <summary>
        /// Response stauts ok with data
        /// </summary>
        /// <param name="objData"></param>
        /// <returns></returns>
        public static FQHttpResponse Ok(object objData)
        {
            // Uses SerializeObject, while Json(object) uses SerializeObject2, so these two
            // factories may not produce the same text for the same object.
            var data = JsonConvert2.SerializeObject(objData);
            var bytes = Encoding.UTF8.GetBytes(data);
            // No content type is set, unlike Json(object).
            return new FQHttpResponse(HttpStatusCode.OK, bytes);
        }

        /// <summary>
        /// Response data json
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static FQHttpResponse Json(string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            return new FQHttpResponse(HttpStatusCode.OK, bytes, "application/json");
        }

        /// <summary>
        /// Response data json
        /// </summary>
        /// <param name="objData"></param>
        /// <returns></returns>
        public static FQHttpResponse Json(object objData)
        {
            var data = JsonConvert2.SerializeObject2(objData);
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            return new FQHttpResponse(HttpStatusCode.OK, bytes, "application/json");
        }

        /// <summary>
        /// Response file not found
        /// </summary>
        /// <returns></returns>
        public static FQHttpResponse NotFound()
        {
            return new FQHttpResponse(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Bad request. Use check param
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static FQHttpResponse BadRequest(string message)
        {
            // Throws if message is null, for the same reason as Ok(string).
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            return new FQHttpResponse(HttpStatusCode.BadRequest, bytes);
        }

        /// <summary>
        /// Respone status code not use
        /// </summary>
        /// <returns></returns>
        public static FQHttpResponse MethodNotAllowed()
        {
            return new FQHttpResponse(HttpStatusCode.MethodNotAllowed);
        }

        /// <summary>
        /// Respone status code of server
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static FQHttpResponse ServerError(string message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            return new FQHttpResponse(HttpStatusCode.InternalServerError, bytes);
        }

        /// <summary>
        /// Response data is image jpg
        /// </summary>
        /// <param name="imageData"></param>
        /// <returns></returns>
        public static FQHttpResponse ImageJPG(byte[] imageData, DateTime lastModifier)
        {
            var response = new FQHttpResponse(HttpStatusCode.OK, imageData, "image/jpeg");
            // The "r" format only appends "GMT" and does not convert the time, so pass a UTC
            // DateTime; a local time would be sent with the wrong offset.
            response.LastModifier = lastModifier.ToString("r");
            return response;
        }

        /// <summary>
        /// Response media video to client
        /// </summary>
        /// <param name="videoFileName"></param>
        /// <param name="lastModifier"></param>
        /// <returns></returns>
        public static FQHttpResponse VideoMP4(string videoFileName, DateTime lastModifier)
        {
            // Data stays null; the body is named by FileName instead of being held in memory.
            var response = new FQHttpResponse(HttpStatusCode.OK);
            response.FileName = videoFileName;
            response.ContentType = "video/mp4";
            // Advertises that the client may ask for byte ranges, which players use to seek.
            response.AcceptRanges = "bytes";
            // Needs a UTC DateTime, as in ImageJPG.
            response.LastModifier = lastModifier.ToString("r");
            return response;
        }
    }
}
