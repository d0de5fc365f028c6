// Stand-in for BestHTTP's HTTP request: a plain replacement over HttpWebRequest so the game's scripts run outside Unity.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using BestHTTP.Forms;
using UnityEngine;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HttpRequest originalRequest, HTTPResponse response);

    /// <summary>
    /// Only GET and POST exist in this stub; BestHTTP's HTTPMethods also has Head, Put, Delete,
    /// Patch and others.
    /// </summary>
    public enum HTTPMethods
    {
        Get,
        Post
    }

    /// <summary>
    /// This stub has no Queued, Aborted or ConnectionTimedOut state. A request that times out while
    /// connecting ends as TimedOut, where BestHTTP would report ConnectionTimedOut.
    /// </summary>
    public enum HTTPRequestStates
    {
        Initial,
        Processing,
        Finished,
        Error,
        TimedOut
    }

    /// <summary>
    /// Runs on a worker thread; the state is set and the callback called on the main thread's next frame.
    /// An HTTP error status still finishes with a response.
    /// </summary>
    public class HttpRequest
    {
        public TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
        public TimeSpan Timeout = TimeSpan.FromSeconds(60);
        public HTTPRequestStates State { get; private set; }
        public Exception Exception { get; private set; }

        private readonly Uri uri;
        private readonly HTTPMethods method;
        private readonly OnRequestFinishedDelegate callback;
        private HTTPMultiPartForm form;

        public HttpRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            this.uri = uri;
            this.method = method;
            this.callback = callback;
        }

        public void SetForm(HTTPMultiPartForm form)
        {
            this.form = form;
        }

        public HttpRequest Send()
        {
            State = HTTPRequestStates.Processing;
            new Thread(Run) { IsBackground = true }.Start();
            return this;
        }

        private void Run()
        {
            HTTPRequestStates state = HTTPRequestStates.Finished;
            HTTPResponse response = null;
            Exception error = null;
            try
            {
                HttpWebRequest web = (HttpWebRequest)WebRequest.Create(uri);
                web.Method = method.ToString().ToUpperInvariant();
                // HttpWebRequest has no separate connect timeout, so the two limits are added.
                web.Timeout = web.ReadWriteTimeout = (int)(ConnectTimeout + Timeout).TotalMilliseconds;
                form?.WriteTo(web);
                using (HttpWebResponse r = GetResponse(web))
                {
                    response = new HTTPResponse(r);
                }
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.Timeout)
            {
                state = HTTPRequestStates.TimedOut;
            }
            catch (Exception e)
            {
                state = HTTPRequestStates.Error;
                error = e;
            }
            EngineLoop.Post(() =>
            {
                State = state;
                Exception = error;
                callback?.Invoke(this, response);
            });
        }

        private static HttpWebResponse GetResponse(HttpWebRequest web)
        {
            try
            {
                return (HttpWebResponse)web.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }
    }

    public class HTTPResponse
    {
        public int StatusCode { get; }
        public byte[] Data { get; }

        internal HTTPResponse(HttpWebResponse response)
        {
            StatusCode = (int)response.StatusCode;
            using (MemoryStream body = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(body);
                Data = body.ToArray();
            }
        }

        public bool IsSuccess
        {
            get { return StatusCode >= 200 && StatusCode < 300; }
        }

        public string DataAsText
        {
            get { return Encoding.UTF8.GetString(Data); }
        }
    }
}
