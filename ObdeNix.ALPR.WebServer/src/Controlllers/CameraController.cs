/*
 * Serves camera listing and recording queries by forwarding request parameters to the host's
 * MyHttpServer.WrapperFunc. Each public method accepts only POST and passes to a private Proc
 * method. That method collects parameters with GetRequestData, serializes them to JSON and invokes
 * WrapperFunc with GET_CAMERAS, GET_RECORD_DATAS or GET_DAY_RECORD_DATAS. The two record queries
 * first check that their required values are in the query string and return Bad Request naming the
 * first one missing. They also turn any exception into Bad Request with its message. A null
 * WrapperFunc yields a failed APIResponse serialized as JSON.
 */
using System;
using System.Net;
using ObdeNix.ALPR.WebServer.Base;
using ObdeNix.Common.Base;
using ObdeNix.Common.Helpers;
using ObdeNix.WebServer.Core;
using ObdeNix.WebServer.Core.Base;
using ObdeNix.WebServer.Core.Controlllers;

namespace ObdeNix.ALPR.WebServer.Controlllers
{
    class CameraController : BaseController
    {
        private static CameraController _instance;

        public FQHttpResponse GetCameras(HttpListenerContext context)
        {
            if (context.Request.HttpMethod == "POST")
            {
                return GetCamerasProc(context);
            }
            else
            {
                return FQHttpResponse.MethodNotAllowed();
            }
        }

        public FQHttpResponse GetRecordDatas(HttpListenerContext context)
        {
            if (context.Request.HttpMethod == "POST")
            {
                return GetRecordDatasProc(context);
            }
            else
            {
                return FQHttpResponse.MethodNotAllowed();
            }
        }

        public FQHttpResponse GetDayRecords(HttpListenerContext context)
        {
            if (context.Request.HttpMethod == "POST")
            {
                return GetDayRecordsProc(context);
            }
            else
            {
                return FQHttpResponse.MethodNotAllowed();
            }
        }

        /// <summary>
        /// Has no required parameters and no try/catch, so an exception from GetRequestData or
        /// WrapperFunc goes up to the caller, unlike the two record paths.
        /// </summary>
        private FQHttpResponse GetCamerasProc(HttpListenerContext context)
        {
            var paramsInfo = GetRequestData(context);

            APIResponse ret = null;
            if (MyHttpServer.Instance.WrapperFunc != null)
            {
                ret = MyHttpServer.Instance.WrapperFunc.Invoke(WRAPPER_MESSAGE_ENUM.GET_CAMERAS, JsonConvert2.SerializeObject(paramsInfo));
            }
            else
            {
                ret = new APIResponse(false, "WrapperFunc is null");
            }

            return FQHttpResponse.Json(ret);
        }

        private FQHttpResponse GetRecordDatasProc(HttpListenerContext context)
        {
            try
            {
                // Presence is checked only in the URL query string, even though the request is a
                // POST, so a value sent only in the body still fails here. Checks run in order, so
                // a request missing all three is told only about camId.
                if (context.Request.QueryString["camId"] == null)
                {
                    return FQHttpResponse.BadRequest("camId is required");
                }

                if (context.Request.QueryString["timeStart"] == null)
                {
                    return FQHttpResponse.BadRequest("timeStart is required");
                }

                if (context.Request.QueryString["timeEnd"] == null)
                {
                    return FQHttpResponse.BadRequest("timeEnd is required");
                }

                // Values are checked for presence only, not for format or whether timeStart
                // precedes timeEnd, before being forwarded.
                var paramsInfo = GetRequestData(context);

                APIResponse ret = null;
                if (MyHttpServer.Instance.WrapperFunc != null)
                {
                    // The host receives the three required values only as part of this serialized
                    // parameter data.
                    ret = MyHttpServer.Instance.WrapperFunc.Invoke(WRAPPER_MESSAGE_ENUM.GET_RECORD_DATAS, JsonConvert2.SerializeObject(paramsInfo));
                }
                else
                {
                    ret = new APIResponse(false, "WrapperFunc is null");
                }

                return FQHttpResponse.Json(ret);
            }
            catch (Exception ex)
            {
                // Any exception in this path, including one thrown by the host inside WrapperFunc,
                // becomes Bad Request carrying the exception message.
                return FQHttpResponse.BadRequest(ex.Message);
            }
        }

        private FQHttpResponse GetDayRecordsProc(HttpListenerContext context)
        {
            try
            {
                // Only cameraIds is required for day records; no time bounds are checked before
                // forwarding.
                if (context.Request.QueryString["cameraIds"] == null)
                {
                    return FQHttpResponse.BadRequest("cameraIds is required");
                }

                var paramsInfo = GetRequestData(context);

                APIResponse ret = null;
                if (MyHttpServer.Instance.WrapperFunc != null)
                {
                    ret = MyHttpServer.Instance.WrapperFunc.Invoke(WRAPPER_MESSAGE_ENUM.GET_DAY_RECORD_DATAS, JsonConvert2.SerializeObject(paramsInfo));
                }
                else
                {
                    ret = new APIResponse(false, "WrapperFunc is null");
                }

                return FQHttpResponse.Json(ret);
            }
            catch (Exception ex)
            {
                // As with record data, failures are reported as Bad Request rather than as a
                // failed APIResponse.
                return FQHttpResponse.BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards; Route calls all three camera endpoints
        /// through it.
        /// </summary>
        public static CameraController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CameraController();
                }
                return _instance;
            }
        }
    }
}
