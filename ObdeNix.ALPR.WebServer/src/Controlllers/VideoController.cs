/*
 * Serves MP4 video files for URLs under /video/. Render maps the rest of the path through
 * WebServerHelper.GetAbsoluteFilePath and returns the file with its UTC last-write time, or Bad
 * Request when that file does not exist.
 */
using System.IO;
using System.Net;
using ObdeNix.ALPR.WebServer.Helpers;
using ObdeNix.Common.Helpers;
using ObdeNix.WebServer.Core.Base;
using ObdeNix.WebServer.Core.Controlllers;

namespace ObdeNix.ALPR.WebServer.Controlllers
{
    class VideoController : BaseController
    {
        private static VideoController _instance;

        public FQHttpResponse Render(HttpListenerContext context)
        {
            var relativePath = context.Request.Url.AbsolutePath.Substring("/video/".Length);
            // ftp_ paths map to null, and File.Exists(null) returns false, so FTP videos always
            // get Bad Request here; a path that GetAbsoluteFilePath rejects does the same.
            var videoFileName = relativePath.StartsWith("ftp_") ? null : WebServerHelper.GetAbsoluteFilePath(relativePath);
            if (!File.Exists(videoFileName))
            {
                return FQHttpResponse.BadRequest("video file name not found");
            }

            // UTC write time matches what the image path reports for local files.
            var lastModifyTime = File.GetLastWriteTimeUtc(videoFileName);

            return FQHttpResponse.VideoMP4(videoFileName, lastModifyTime);
        }

        public static VideoController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VideoController();
                }
                return _instance;
            }
        }
    }
}
