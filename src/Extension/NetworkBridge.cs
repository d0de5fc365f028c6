using System;
using BestHTTP;

namespace Extension
{
    public static class NetworkBridge
    {
        /// <summary>
        /// HTTP GET; the callback runs on the main thread with success = finished with a 2xx status,
        /// and the body (null when nothing was received).
        /// </summary>
        public static void HttpGetWithCallback(string url, Action<bool, byte[]> callback)
        {
            new HttpRequest(new Uri(url), HTTPMethods.Get, (req, resp) =>
            {
                callback(req.State == HTTPRequestStates.Finished && resp.IsSuccess, resp?.Data);
            }).Send();
        }
    }
}
