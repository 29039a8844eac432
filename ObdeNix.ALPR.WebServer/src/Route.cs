/*
 * Dispatches each request by URL path to a controller singleton, or handles master notifications
 * directly through WrapperFunc. Camera and bookmark API paths must match exactly, while
 * visit-history, recognition, video, image and master paths match by prefix. Checks run in order
 * and the first match wins. GetImageRouteUrl and GetVideoRouteUrl build the absolute URLs that
 * ImageController and VideoController serve, from the server address and a short path.
 */
using System.Net;
using ObdeNix.ALPR.WebServer.Controlllers;
using ObdeNix.WebServer.Core.Base;

namespace ObdeNix.ALPR.WebServer
{
    public class Route
    {
        public static FQHttpResponse Process(HttpListenerContext context)
        {
            var route = context.Request.Url.AbsolutePath;
            if (route == "/api/cameras")
                return CameraController.Instance.GetCameras(context);
            if (route == "/api/record-datas")
                return CameraController.Instance.GetRecordDatas(context);
            if (route == "/api/day-records")
                return CameraController.Instance.GetDayRecords(context);

            if (route == "/api/bookmarks")
                return BookmarkController.Instance.GetBookmarks(context);
            if (route == "/api/save-bookmark")
                return BookmarkController.Instance.SaveBookmark(context);
            if (route == "/api/delete-bookmark")
                return BookmarkController.Instance.DeleteBookmark(context);

            // Prefix match, so /api/visit-history/anything also reaches this controller.
            if (route.StartsWith("/api/visit-history"))
                return VisitCustomerController.Instance.GetVisitCustomers(context);

            if (route.StartsWith("/api/recognition"))
                return RecognitionController.Instance.Recognition(context);

            if (route.StartsWith("/video/"))
                return VideoController.Instance.Render(context);

            if (route.StartsWith("/img/"))
                return ImageController.Instance.Render(context);

            if (route.StartsWith("/master/resurrected"))
            {
                // The host's result is discarded; Ok is returned once the call returns.
                MyHttpServer.Instance.WrapperFunc.Invoke(Base.WRAPPER_MESSAGE_ENUM.MASTER_RESURRECTED, null);
                return FQHttpResponse.Ok("Ok");
            }

            if (route.StartsWith("/master/setting"))
            {
                // The host gets only the message kind with a null payload, and its APIResponse is
                // returned as JSON.
                var apiResp = MyHttpServer.Instance.WrapperFunc.Invoke(Base.WRAPPER_MESSAGE_ENUM.MASTER_SYNC_SETTING, null);
                return FQHttpResponse.Json(apiResp);
            }

            if (route == "/")
                return FQHttpResponse.Ok("Welcome to http://vendor.example");

            // Any path not matched above, including /api/ paths with extra segments after an
            // exact-match route, gets Not Found.
            return FQHttpResponse.NotFound();
        }

        public static string GetImageRouteUrl(string img)
        {
            // img is a short path from WebServerHelper, e.g. c_images/a.jpg gives the server
            // address followed by /img/c_images/a.jpg.
            return string.Format("{0}/img/{1}", MyHttpServer.Instance.GetWebServerAddress(), img);
        }

        public static string GetVideoRouteUrl(string video)
        {
            // video is a short path such as c_records/v.mp4; ftp_ paths built here are answered
            // with Bad Request by VideoController.
            return string.Format("{0}/video/{1}", MyHttpServer.Instance.GetWebServerAddress(), video);
        }
    }
}
