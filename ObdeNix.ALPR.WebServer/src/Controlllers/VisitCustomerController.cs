/*
 * Returns visit history for a time window by querying VisitCustomerRepository directly rather than
 * through WrapperFunc. It does not derive from BaseController, does not check the HTTP method and
 * has no try/catch, so conversion or search errors go up to the caller.
 */
using System.Net;
using ObdeNix.Common.Base;
using ObdeNix.Common.Helpers;
using ObdeNix.WebServer.Core.Base;
using ObdeNix.WebServer.Core.Controlllers;
using ObdeNix.ALPR.Repository.Repositories;
using ObdeNix.ALPR.Repository.Base;

namespace ObdeNix.ALPR.WebServer.Controlllers
{
    class VisitCustomerController
    {
        private static VisitCustomerController _instance;

        public FQHttpResponse GetVisitCustomers(HttpListenerContext context)
        {
            // fromTime is checked before toTime, so a request missing both is told only about
            // fromTime.
            if (context.Request.QueryString["fromTime"] == null)
            {
                return FQHttpResponse.BadRequest("fromTime is required");
            }

            if (context.Request.QueryString["toTime"] == null)
            {
                return FQHttpResponse.BadRequest("toTime is required");
            }

            // Both bounds are parsed by Utils.ConvertStringToDateTime exactly as given in the
            // query string.
            var fromTime = Utils.ConvertStringToDateTime(context.Request.QueryString["fromTime"]);
            var toTime = Utils.ConvertStringToDateTime(context.Request.QueryString["toTime"]);

            // Search always gets the fixed trailing arguments 0 and 100, whatever the request
            // contains.
            var ret = new VisitCustomerRepository().Search(new SearchVisitCustHistoryParams() { FromTime = fromTime, ToTime = toTime }, 0, 100);
            
            return FQHttpResponse.Json(ret);
        }


        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static VisitCustomerController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VisitCustomerController();
                }
                return _instance;
            }
        }
    }
}
