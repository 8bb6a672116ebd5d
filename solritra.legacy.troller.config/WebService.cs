/*
 * Wraps HttpWebRequest for one server whose base URI is given a trailing slash. createRequest
 * builds a request for base URI plus a path and keeps it in a field that every send, post and test
 * call then uses, so it has to run first and an instance handles one request at a time.
 * getSessionResponse and getResponse send on the caller's thread and return the response.
 * sendRequest writes any body on the caller's thread, then reads the reply on a new thread and
 * passes it to OnReceiveData subscribers chunk by chunk. Most failures are caught, kept in
 * ErrorDescription and reported through that event as a one-chunk message with an error status.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace solritra.legacy.troller.config
{
    public class WebService
    {
        public delegate void OnReceiveDataHandler(
          object sender,
          OnReceiveDataEventArgs e);
        /// <summary>
        /// One instance is reused for every chunk of a streamed read, so handlers see running
        /// totals and can set Cancel. Each error report uses a fresh instance whose chunk is the
        /// message text, whose three counts equal its length, and whose Done stays false.
        /// </summary>
        public class OnReceiveDataEventArgs
        {
            /// <summary>
            /// In streamed reads the counts are characters decoded by the StreamReader, while
            /// ExpectedBytes is the response ContentLength in bytes (-1 when none is sent), so
            /// TotalBytes need not reach it.
            /// </summary>
            public int CurrentByteCount = 0;
            public long TotalBytes = 0;
            public long ExpectedBytes = 0;
            public int NumberOfReads = 0;
            /// <summary>
            /// In streamed reads this is the whole buffer of lBufferSize characters; only the first
            /// CurrentByteCount are data and the rest stay '\0'.
            /// </summary>
            public char[] CurrentChunk;
            public bool Done = false;
            /// <summary>
            /// A handler sets this to stop readResponse after the current chunk; a cancelled read
            /// gets no Done callback.
            /// </summary>
            public bool Cancel = false;
            /// <summary>
            /// Stays OK for streamed chunks. Error reports use BadRequest from createRequest and
            /// getResponse, InternalServerError from postData and readResponse, or the reply's own
            /// code for a non-200 status.
            /// </summary>
            public HttpStatusCode StatusCode = HttpStatusCode.OK;
        }

        private string username = "";
        private string password = "";
        private string session = "";
        private string data = "";
        private WebMethods httpMethod = WebMethods.GET;
        private string _uri = "";
        private string m_Err = "";
        private OnReceiveDataHandler OnReceiveDataEvent;
        
        private HttpWebRequest request = null;
        /// <summary>
        /// A field so that readResponse and testConnection can close it from their error paths; the
        /// getResponse overloads use locals and leave it alone.
        /// </summary>
        private HttpWebResponse response = null;
        /// <summary>
        /// Characters per Read in readResponse, set by sendRequest. With 0 the first Read returns
        /// 0, so only the Done callback fires. A negative size makes the buffer allocation throw,
        /// which is reported as an error.
        /// </summary>
        private long lBufferSize = 0;

        /// <summary>
        /// Handlers run on the thread raising the event, which for sendRequest is the worker
        /// thread, so handlers touching UI controls need to marshal back.
        /// </summary>
        public event OnReceiveDataHandler OnReceiveData
        {
            add { OnReceiveDataEvent += value; }
            remove { OnReceiveDataEvent -= value; }
        }

        public string UserName
        {
            get { return username; }
            set { username = value; }
        }
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        public WebMethods Method
        {
            get { return httpMethod; }
            set { httpMethod = value; }
        }
        public String ServerUri
        {
            get { return _uri; }
        }
        public String Session
        {
            get { return session; }
        }
        public String ErrorDescription
        {
            get { return m_Err; }
        }
        
        /// <summary>
        /// Leaves the base URI empty, so createRequest must then be given an absolute URI or the
        /// Uri constructor fails and the error is reported.
        /// </summary>
        public WebService()
        {
        }
        public WebService(String uri, String usern, String passw)
            : this(uri)
        {
            username = usern;
            password = passw;
        }
        /// <summary>
        /// The slash makes base ".../api" plus path "rooms" give ".../api/rooms", not
        /// ".../apirooms"; a null uri throws here.
        /// </summary>
        public WebService(String uri)
        {
            _uri = uri;
            if (!_uri.EndsWith("/"))
                _uri += "/";
        }
        /// <summary>
        /// Clears request first, so after a failure it returns null and later calls see null too.
        /// Changing UserName or Password afterwards does not affect the request built here.
        /// </summary>
        public HttpWebRequest createRequest(string session)
        {
            this.session = session;
            request = null;
            try
            {
                Uri _url = new Uri(_uri + session);

                if (_url != null)
                {
                    request = (HttpWebRequest)(System.Net.WebRequest.Create(_url));
                    request.Credentials = new System.Net.NetworkCredential(UserName, Password);
                }
            }
            catch (Exception)
            {
                m_Err = "Could not create R25 server request.\nCheck your settings and try again.";

                if (OnReceiveDataEvent != null)
                {
                    OnReceiveDataEventArgs evt = new OnReceiveDataEventArgs();
                    
                    evt.CurrentChunk = m_Err.ToCharArray();
                    evt.CurrentByteCount = m_Err.Length;
                    evt.ExpectedBytes = m_Err.Length;
                    evt.TotalBytes = m_Err.Length;
                    evt.StatusCode = HttpStatusCode.BadRequest;
                    OnReceiveDataEvent(this, evt);
                }
            }
            return request;

        }
        /// <summary>
        /// Needs createRequest first; applies Method, writes no body and returns at once, with
        /// results arriving only through OnReceiveData. With lSize 4096 a 10000-character reply
        /// comes in chunks of at most 4096, e.g. 4096, 4096 and 1808, then one Done callback with
        /// TotalBytes 10000.
        /// </summary>
        public void sendRequest(long lSize)
        {
            lBufferSize = lSize;
            
            convertMethod();
            
            ThreadStart job = new ThreadStart(readResponse);

            Thread worker = new Thread(job);
            worker.Start();
              
        }
        /// <summary>
        /// The body is written on the caller's thread before the worker starts. postData reports
        /// its own failures, so the worker still starts and reads a reply even when writing the
        /// body failed, as it does for GET, which refuses a body.
        /// </summary>
        public void sendRequest(string post, long lSize)
        {
            data = post;
            lBufferSize = lSize;
            convertMethod();
            request.PreAuthenticate = true;
            request.AllowWriteStreamBuffering = false;
            postData();

            ThreadStart job = new ThreadStart(readResponse);

            Thread worker = new Thread(job);
            worker.Start();
        }
        /// <summary>
        /// Returns null when creation failed, which has already been reported; otherwise the caller
        /// owns the response and closes it.
        /// </summary>
        public HttpWebResponse getSessionResponse(string session)
        {
            createRequest(session);
            if (request != null)
            {
                return getResponse();
            }
            else
            {
                return null;
            }
        }
        public HttpWebResponse getSessionResponse(string session, string post)
        {
            createRequest(session);
            if (request != null)
            {
                return getResponse(post);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// The writer's text is sent as UTF-8 whatever the writer's Encoding property says.
        /// </summary>
        public HttpWebResponse getSessionResponse(string session, StringWriter sw)
        {
            createRequest(session);
            if (request != null)
            {
                return getResponse(sw);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Unlike the other overloads this has no catch, so failures from GetResponse, including
        /// the WebException raised for HTTP error statuses, reach the caller.
        /// </summary>
        public HttpWebResponse getResponse()
        {
            HttpWebResponse response = null;

            convertMethod();
            
            if (request != null)
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            return response;
        }
        /// <summary>
        /// postData reports its own failures, so this catch handles those from preparing the
        /// request and from GetResponse, and the method then returns null.
        /// </summary>
        public HttpWebResponse getResponse(string post)
        {
            HttpWebResponse response = null;
            try
            {
                data = post;
                convertMethod();
                request.PreAuthenticate = true;
                postData();
                if (request != null)
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
            }
            catch (Exception e)
            {
                m_Err = e.Message;

                if (OnReceiveDataEvent != null)
                {
                    OnReceiveDataEventArgs evt = new OnReceiveDataEventArgs();
                    evt.CurrentChunk = m_Err.ToCharArray();
                    evt.CurrentByteCount = m_Err.Length;
                    evt.ExpectedBytes = m_Err.Length;
                    evt.TotalBytes = m_Err.Length;
                    evt.StatusCode = HttpStatusCode.BadRequest;
                    OnReceiveDataEvent(this, evt);
                }
            } 
            return response;

        }
        public HttpWebResponse getResponse(StringWriter sw)
        {
            HttpWebResponse response = null;
            try
            {
                convertMethod();
                request.PreAuthenticate = true;
                postData(sw);
                if (request != null)
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
            }
            catch (Exception e)
            {
                m_Err = e.Message;

                if (OnReceiveDataEvent != null)
                {
                    OnReceiveDataEventArgs evt = new OnReceiveDataEventArgs();
                    evt.CurrentChunk = m_Err.ToCharArray();
                    evt.CurrentByteCount = m_Err.Length;
                    evt.ExpectedBytes = m_Err.Length;
                    evt.TotalBytes = m_Err.Length;
                    evt.StatusCode = HttpStatusCode.BadRequest;
                    OnReceiveDataEvent(this, evt);
                }
            }
            return response;

        }
        /// <summary>
        /// Sends the existing request with whatever Method it already has and returns true only if
        /// GetResponse returns. Any exception, including an HTTP error status, gives false without
        /// touching ErrorDescription or raising the event.
        /// </summary>
        public bool testConnection()
        {
            bool bRet = false;

            try
            {
                if (request != null)
                {
                    response = (HttpWebResponse)request.GetResponse();
                    if (response != null)
                    {
                        bRet = true;
                        response.Close();
                        response = null;
                    }
                }
            }
            catch (Exception)
            {
            }
            return bRet;
        }
        /// <summary>
        /// Needs a non-null request; a Method outside these four cases leaves request.Method
        /// unchanged.
        /// </summary>
        private void convertMethod()
        {
            switch (Method)
            {
                case WebMethods.GET:
                    request.Method = "GET";
                    break;
                case WebMethods.POST:
                    request.Method = "POST";
                    break;
                case WebMethods.PUT:
                    request.Method = "PUT";
                    break;
                case WebMethods.DELETE:
                    request.Method = "DELETE";
                    break;
            }
        }
        /// <summary>
        /// Writes data as the body; failures are reported and swallowed, so callers go on to
        /// GetResponse.
        /// </summary>
        private void postData()
        {
            TextWriter tw = null;
            try
            {
                if (request != null)
                {
                    // PUT and POST set type and length, which an unbuffered stream needs first.
                    if (httpMethod == WebMethods.PUT || httpMethod == WebMethods.POST)
                    {
                        request.AllowWriteStreamBuffering = false;
                        // A StreamWriter over a stream writes UTF-8 with no byte order mark,
                        // matching this charset and the byte count. For example, "<a>é</a>" is 8
                        // characters but 9 bytes, so a ContentLength of 8 would not match what is
                        // written.
                        request.ContentType = "text/xml;charset=UTF-8";
                        // The length counts the UTF-8 bytes that the StreamWriter below writes.
                        request.ContentLength = Encoding.UTF8.GetByteCount(data);
                    }
                    //Send request.
                    tw = new StreamWriter(request.GetRequestStream());
                    if (tw != null)
                    {
                        tw.Write(data);
                        tw.Close();
                        tw = null;
                    }
                }
            }
            catch (Exception e)
            {
                m_Err = e.Message;

                if (OnReceiveDataEvent != null)
                {
                    OnReceiveDataEventArgs evt = new OnReceiveDataEventArgs();
                    evt.CurrentChunk = m_Err.ToCharArray();
                    evt.CurrentByteCount = m_Err.Length;
                    evt.ExpectedBytes = m_Err.Length;
                    evt.TotalBytes = m_Err.Length;
                    evt.StatusCode = HttpStatusCode.InternalServerError;
                    OnReceiveDataEvent(this, evt);
                }

                if (tw != null)
                {
                    // Clean up the streams
                    tw.Close();
                }
            }
        }
        /// <summary>
        /// Unlike postData(), this sets an unbuffered stream, content type and length whatever the
        /// Method. It sends the writer's text rather than data, and declares no charset though the
        /// text is written as UTF-8.
        /// </summary>
        private void postData(StringWriter sw)
        {
            TextWriter tw = null;
            try
            {
                if (request != null)
                {
                    request.AllowWriteStreamBuffering = false;
                    request.ContentType = "text/xml";
                    // The length counts the UTF-8 bytes that the StreamWriter below writes.
                    request.ContentLength = Encoding.UTF8.GetByteCount(sw.ToString());
                    //Send request.  

                    tw = new StreamWriter(request.GetRequestStream());
                    if (tw != null)
                    {
                        tw.Write(sw.ToString());
                        tw.Close();
                        tw = null;
                    }
                }
            }
            catch (Exception e)
            {
                m_Err = e.Message;

                if (OnReceiveDataEvent != null)
                {
                    OnReceiveDataEventArgs evt = new OnReceiveDataEventArgs();
                    evt.CurrentChunk = m_Err.ToCharArray();
                    evt.CurrentByteCount = m_Err.Length;
                    evt.ExpectedBytes = m_Err.Length;
                    evt.TotalBytes = m_Err.Length;
                    evt.StatusCode = HttpStatusCode.InternalServerError;
                    OnReceiveDataEvent(this, evt);
                }

                if (tw != null)
                {
                    // Clean up the streams
                    tw.Close();
                }
            }
        }
        private void readResponse()
        {
            TextReader tr = null;

            try
            {
                // the response
                if (request != null)
                {
                    response = (HttpWebResponse)request.GetResponse();

                    if( response != null )
                    {
                        // A non-200 status that GetResponse did not turn into an exception lands
                        // here. The body is not read; subscribers get one chunk holding
                        // StatusDescription with that code and no Done callback.
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            // the call did not work, it is a HTTP error
                            if (OnReceiveDataEvent != null)
                            {
                                OnReceiveDataEventArgs evt = new OnReceiveDataEventArgs();
                                string msg = response.StatusDescription;
                                evt.CurrentChunk = msg.ToCharArray();
                                evt.CurrentByteCount = msg.Length;
                                evt.ExpectedBytes = msg.Length;
                                evt.TotalBytes = msg.Length;
                                evt.StatusCode = response.StatusCode;
                                OnReceiveDataEvent(this, evt);
                            }
                            response.Close();
                            response = null;
                            return;
                        }

                        tr = new StreamReader(response.GetResponseStream());
                        if (tr != null)
                        {
                            OnReceiveDataEventArgs evt = new OnReceiveDataEventArgs();
                            evt.ExpectedBytes = response.ContentLength;
                            long total = 0;
                            int count = 1;
                            int reads = 0;
                            while (count > 0)
                            {
                                // A fresh array per read keeps a chunk that a handler holds on to
                                // from being overwritten by the next read.
                                char[] buffer = new char[lBufferSize];
                                count = tr.Read(buffer, 0, buffer.Length);
                                if (count > 0)
                                {
                                    ++reads;
                                    total += count;

                                    // Without subscribers the body is still read to the end and
                                    // discarded.
                                    if (OnReceiveDataEvent != null)
                                    {
                                        evt.TotalBytes = total;
                                        evt.CurrentByteCount = count;
                                        evt.NumberOfReads = reads;
                                        evt.CurrentChunk = buffer;
                                        OnReceiveDataEvent(this, evt);
                                        // check to see if we need to stop!
                                        if (evt.Cancel)
                                        {
                                            break;
                                        }
                                    }
                                }
                                buffer = null;
                            }

                            // The final callback keeps the last totals: after chunks of 4096 and
                            // 1808 it carries TotalBytes 5904, NumberOfReads 2, CurrentByteCount
                            // 0, an empty chunk and Done true.
                            if (OnReceiveDataEvent != null && evt.Cancel == false)
                            {
                                evt.CurrentByteCount = 0;
                                evt.CurrentChunk = "".ToCharArray();
                                evt.Done = true;
                                OnReceiveDataEvent(this, evt);
                            }
                            tr.Close();
                        }

                        response.Close();
                        response = null;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures from GetResponse, from reading or from a handler's own exception end up
                // here and are reported with InternalServerError.
                m_Err = e.Message;

                if (OnReceiveDataEvent != null)
                {
                    OnReceiveDataEventArgs evt = new OnReceiveDataEventArgs();
                    evt.CurrentChunk = m_Err.ToCharArray();
                    evt.CurrentByteCount = m_Err.Length;
                    evt.ExpectedBytes = m_Err.Length;
                    evt.TotalBytes = m_Err.Length;
                    evt.StatusCode = HttpStatusCode.InternalServerError;
                    OnReceiveDataEvent(this, evt);
                }

                // An HTTP error status comes with a response that holds the connection.
                if (e is WebException && ((WebException)e).Response != null)
                {
                    ((WebException)e).Response.Close();
                }
                if (response != null)
                {
                    response.Close();
                    response = null;
                }
                if (tr != null)
                {
                    tr.Close();
                }
            }
        }
    }
}
