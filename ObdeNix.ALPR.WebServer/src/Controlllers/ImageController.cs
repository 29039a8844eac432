/*
 * Serves image bytes for URLs under /img/ as JPEG responses. Render strips the /img/ prefix, hands
 * the rest to WebServerHelper.LoadLocalImageByteArrayFromRelativePath, and returns Not Found when
 * no bytes come back.
 */
using System;
using System.Net;
using ObdeNix.ALPR.WebServer.Helpers;
using ObdeNix.WebServer.Core.Base;
using ObdeNix.WebServer.Core.Controlllers;

namespace ObdeNix.ALPR.WebServer.Controlllers
{
    class ImageController : BaseController
    {
        private static ImageController _instance;

        public FQHttpResponse Render(HttpListenerContext context)
        {
            var isDefault = false;
            if (context.Request.QueryString["default"] != null)
            {
                var s = context.Request.QueryString["default"];
                // default=1 or default=true, in any letter case, asks the helper for the
                // placeholder image when the real one is missing; any other value, such as
                // default=yes, leaves isDefault false.
                isDefault = s == "1" || s.ToLower() == "true";
            }

            DateTime lastModifyTime;
            // The fixed-length Substring relies on the path starting with /img/, which Route
            // checks before calling here.
            var realRenderData = WebServerHelper.LoadLocalImageByteArrayFromRelativePath(context.Request.Url.AbsolutePath.Substring("/img/".Length), out lastModifyTime, isDefault);
            if (realRenderData == null)
            {
                return FQHttpResponse.NotFound();
            }

            return FQHttpResponse.ImageJPG(realRenderData, lastModifyTime);
        }

        public static ImageController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ImageController();
                }
                return _instance;
            }
        }
    }
}
