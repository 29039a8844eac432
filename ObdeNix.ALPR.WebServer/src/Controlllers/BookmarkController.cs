/*
 * Serves the bookmark API routes by handing each request's data to the host-supplied
 * MyHttpServer.WrapperFunc. Each public entry point accepts only POST and otherwise returns Method
 * Not Allowed. Its private Proc method reads the request parameters with GetRequestData,
 * serializes them to JSON, and invokes WrapperFunc with the matching message kind: get, save or
 * delete. When WrapperFunc is null, a failed APIResponse is produced instead, and either result is
 * written back as JSON. The controller is a singleton created on first use through Instance.
 */
using System.Net;
using ObdeNix.ALPR.WebServer.Base;
using ObdeNix.Common.Base;
using ObdeNix.Common.Helpers;
using ObdeNix.WebServer.Core;
using ObdeNix.WebServer.Core.Base;
using ObdeNix.WebServer.Core.Controlllers;

namespace ObdeNix.ALPR.WebServer.Controlllers
{
    class BookmarkController : BaseController
    {
        /// <summary>
        /// Backing field for Instance; it stays null until the first access.
        /// </summary>
        private static BookmarkController _instance;

        public FQHttpResponse GetBookmarks(HttpListenerContext context)
        {
            if (context.Request.HttpMethod == "POST")
            {
                return GetBookmarksProc(context);
            }
            else
            {
                return FQHttpResponse.MethodNotAllowed();
            }
        }

        public FQHttpResponse SaveBookmark(HttpListenerContext context)
        {
            if (context.Request.HttpMethod == "POST")
            {
                return SaveBookmarkProc(context);
            }
            else
            {
                return FQHttpResponse.MethodNotAllowed();
            }
        }


        public FQHttpResponse DeleteBookmark(HttpListenerContext context)
        {
            if (context.Request.HttpMethod == "POST")
            {
                return DeleteBookmarkProc(context);
            }
            else
            {
                return FQHttpResponse.MethodNotAllowed();
            }
        }

        private FQHttpResponse GetBookmarksProc(HttpListenerContext context)
        {
            // Parameters are forwarded as a whole and are not checked here; interpreting keys such
            // as a bookmark id is left to the host.
            var paramsInfo = GetRequestData(context);

            APIResponse ret = null;
            if (MyHttpServer.Instance.WrapperFunc != null)
            {
                // The host receives only the message kind and this JSON string, so the parameter
                // names the client sends become the host's contract.
                ret = MyHttpServer.Instance.WrapperFunc.Invoke(WRAPPER_MESSAGE_ENUM.GET_BOOKMARKS, JsonConvert2.SerializeObject(paramsInfo));
            }
            else
            {
                ret = new APIResponse(false, "WrapperFunc is null");
            }

            // A null WrapperFunc is reported inside the JSON body as a failed APIResponse, not as
            // a separate error response.
            return FQHttpResponse.Json(ret);
        }

        private FQHttpResponse SaveBookmarkProc(HttpListenerContext context)
        {
            var paramsInfo = GetRequestData(context);

            APIResponse ret = null;
            if (MyHttpServer.Instance.WrapperFunc != null)
            {
                // SAVE_BOOKMARK differs from the other two Proc methods only in this message kind.
                ret = MyHttpServer.Instance.WrapperFunc.Invoke(WRAPPER_MESSAGE_ENUM.SAVE_BOOKMARK, JsonConvert2.SerializeObject(paramsInfo));
            }
            else
            {
                ret = new APIResponse(false, "WrapperFunc is null");
            }

            return FQHttpResponse.Json(ret);
        }

        private FQHttpResponse DeleteBookmarkProc(HttpListenerContext context)
        {
            var paramsInfo = GetRequestData(context);

            APIResponse ret = null;
            if (MyHttpServer.Instance.WrapperFunc != null)
            {
                // DELETE_BOOKMARK gets the same serialized parameters; the controller itself
                // deletes nothing.
                ret = MyHttpServer.Instance.WrapperFunc.Invoke(WRAPPER_MESSAGE_ENUM.DELETE_BOOKMARK, JsonConvert2.SerializeObject(paramsInfo));
            }
            else
            {
                ret = new APIResponse(false, "WrapperFunc is null");
            }

            return FQHttpResponse.Json(ret);
        }

        /// <summary>
        /// Returns the same controller on every call after the first; Route reaches the bookmark
        /// endpoints only through this property.
        /// </summary>
        public static BookmarkController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BookmarkController();
                }
                return _instance;
            }
        }
    }
}
