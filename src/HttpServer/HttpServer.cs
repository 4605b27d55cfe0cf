/*
 * Runs a local HTTP endpoint. The constructor starts an HttpListener on the given prefix and a
 * thread that keeps one accept pending at a time. Each incoming context is routed by kind:
 * WebSocket upgrades, GET actions, token-checked POSTs, CORS preflights, and 405 for anything
 * else. Open WebSockets are kept in a static dictionary shared by every instance, which lets the
 * static notify methods push text to all of them. Stop clears the run flag, aborts the listener
 * and empties that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.WebSockets;
using System.Web;
using System.Threading;
using System.Threading.Tasks;
using melsaTor.BusylightManager;

namespace melsaTor.HttpServer
{
    class HttpServer
    {
        private HttpListener listener = null;
        /// <summary>
        /// Becomes true only after the listener has started, and only Stop sets it back to false.
        /// </summary>
        private bool run = false;
        /// <summary>
        /// Counts accepted WebSocket handshakes. It is incremented with Interlocked because
        /// callbacks run on thread-pool threads.
        /// </summary>
        private int count = 0;

        /// <summary>
        /// Keyed by each handshake's Sec-WebSocket-Key. Every access takes a lock because
        /// handshakes, cleanup, notifications and Stop run on different threads.
        /// </summary>
        private static Dictionary<string, WebSocket> wslist = new Dictionary<string, WebSocket>();

        internal bool IsRunning { get { return run; } }

        internal HttpServer(string uri)
        {
            try
            {
                listener = new HttpListener();
                listener.Prefixes.Add(uri);
                listener.Start();
                run = true;

                Thread server = new Thread(new ThreadStart(this.listen));
                server.Start();
            }
            catch (Exception ex)
            {
                Logger.WriteLine("Exception in HTTP Server: " + ex);
                BLPropertyBase.http_enabled = false;
            }
        }

        private void listen()
        {
            while (run)
            {
                // Each pass starts one asynchronous accept and blocks until it completes. The
                // callback then handles the context on another thread while the loop starts the
                // next accept.
                IAsyncResult result = listener.BeginGetContext(new AsyncCallback(ListenerCallback), listener);
                result.AsyncWaitHandle.WaitOne();
            }
            listener.Close();
        }

        private void ListenerCallback(IAsyncResult result)
        {
            HttpListenerContext context = null;
            try
            {
                // This throws once Stop has aborted the listener. The catch then sees a null
                // context and only logs.
                context = listener.EndGetContext(result);
                string rslt = "OK";
                HttpListenerRequest request = context.Request;

                if (request.IsWebSocketRequest)
                {
                    ProcessWebSocketRequest(context);
                }
                else if (request.HttpMethod == "GET")
                {
                    string action = string.Empty;
                    bool processrequest = false;

                    action = request.QueryString["action"];
                    // These two actions are answered even with no light attached. Every other
                    // action needs IsLightSupported, or the reply is 404 with the body NO_DEVICE.
                    if (action == "busylightdevices" ||
                        action == "prioritylist")
                    {
                        processrequest = true;
                    }

                    // The non-short-circuit | evaluates both operands, but the result is the same
                    // as ||.
                    if (BLPropertyBase.busylight.IsLightSupported | processrequest)
                    {
                        rslt = GetRequestHandler.Process(request.QueryString,
                            request.RemoteEndPoint.Address, request.Headers);
                        SendResponse(context, rslt);
                    }
                    else
                    {
                        rslt = "NO_DEVICE";
                        context.Response.StatusCode = (int)HttpStatusCode.NotFound;

                        Logger.WriteLine("No Busylight Device connected!! Sending 404 NO_DEVICE");
                        SendResponse(context, rslt);
                    }
                }
                else if (request.HttpMethod == "POST")
                {
                    bool postok = true;

                    // Loopback callers need no token unless a web page sent the request.
                    if (!IPAddress.IsLoopback(request.RemoteEndPoint.Address) || request.Headers["Origin"] != null)
                    {
                        string token;
                        token = request.Headers.Get("http_token");
                        if (token == null)
                        {
                            Logger.WriteLine("http_token invalid.");
                            rslt = "Access denied.";
                            postok = false;
                        }

                        if (token != BLPropertyBase.http_token)
                        {
                            Logger.WriteLine("http_token invalid.");
                            rslt = "Access denied.";
                            postok = false;
                        }
                    }

                    // An accepted POST hands the whole context to BusylightManager, which must
                    // write and close the response itself, because SendResponse is not called on
                    // this path.
                    if (postok)
                    {
                        PostRequestHandler.Process(context);
                    }
                    else
                    {
                        // A failed token check answers 401 with the body "Access denied.".
                        context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                        SendResponse(context, rslt);
                    }
                }
                else if (request.HttpMethod == "OPTIONS")
                {
                    string origin;
                    origin = string.Empty;

                    // Every request header of the preflight is logged before it is answered.
                    foreach (string value in request.Headers)
                    {
                        Logger.WriteLine(value + " " + request.Headers[value]);
                    }

                    if (request.Headers.AllKeys.Contains("Origin"))
                    {
                        origin = request.Headers["Origin"];
                    }

                    // A preflight is answered only when it carries an Origin. The reply echoes
                    // that origin, allows the http_token header that a later POST needs, permits
                    // private-network access and lets the browser cache the result for a day.
                    // Without an Origin, the response closes empty with the default status.
                    if (!string.IsNullOrEmpty(origin))
                    {
                        context.Response.StatusCode = (int)HttpStatusCode.NoContent; //204
                        context.Response.AddHeader("Access-Control-Allow-Origin", origin);
                        context.Response.AddHeader("Access-Control-Allow-Methods", "POST, GET, OPTIONS");
                        context.Response.AddHeader("Access-Control-Allow-Private-Network", "true");
                        context.Response.AddHeader("Access-Control-Max-Age", "86400"); //24 hours
                        context.Response.AddHeader("Access-Control-Allow-Headers", "http_token");
                        SendResponse(context, "");
                    }
                    else
                    {
                        context.Response.Close();
                    }
                }
                else
                {
                    // Any method other than GET, POST or OPTIONS gets 405 with no body.
                    context.Response.StatusCode = (int)HttpStatusCode.MethodNotAllowed;
                    context.Response.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine("Exception: " + ex);
                context?.Response.Abort();
            }
        }

        #region Websocket
        /// <summary>
        /// As an async void method it is not awaited by ListenerCallback, so it must catch its own
        /// errors. A failed handshake answers 500 and closes the response.
        /// </summary>
        private async void ProcessWebSocketRequest(HttpListenerContext listenerContext)
        {
            WebSocketContext webSocketContext;

            try
            {
                webSocketContext = await listenerContext.AcceptWebSocketAsync(subProtocol: null);
                Interlocked.Increment(ref count);
                Console.WriteLine("Processed: {0}", count);
            }
            catch (Exception e)
            {
                listenerContext.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                listenerContext.Response.Close();
                Console.WriteLine("Exception: {0}", e);
                return;
            }

            WebSocket webSocket = webSocketContext.WebSocket;
            // Registering the socket here lets NotifyWebSocketClient reach it until it leaves the
            // Open state.
            Add_to_wslist(webSocketContext.SecWebSocketKey, webSocket);

            try
            {
                // One 1024-byte buffer holds a whole message, and later fragments are appended at
                // the offset count.
                byte[] receiveBuffer = new byte[1024];

                while (webSocket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult receiveResult = await webSocket.ReceiveAsync(new ArraySegment<byte>(receiveBuffer), CancellationToken.None);

                    if (receiveResult.MessageType == WebSocketMessageType.Close)
                    {
                        // Answering a close frame moves the socket out of Open, which ends the
                        // loop.
                        await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    }
                    else if (receiveResult.MessageType == WebSocketMessageType.Binary)
                    {
                        // Only text messages are accepted, so a binary frame closes the socket
                        // with InvalidMessageType.
                        await webSocket.CloseAsync(WebSocketCloseStatus.InvalidMessageType, "Cannot accept text frame", CancellationToken.None);
                    }
                    else
                    {
                        // This local count holds the bytes received so far and hides the handshake
                        // counter field.
                        int count = receiveResult.Count;

                        // Example: if the first fragment is 600 bytes, the next receive may fill
                        // at most 424 bytes at offset 600. If the message is still unfinished when
                        // count reaches 1024, the socket is closed with MessageTooBig.
                        while (receiveResult.EndOfMessage == false)
                        {
                            if (count >= 1024)
                            {
                                string closeMessage = string.Format("Maximum message size: {0} bytes.", 1024);
                                await webSocket.CloseAsync(WebSocketCloseStatus.MessageTooBig, closeMessage, CancellationToken.None);
                                return;
                            }

                            receiveResult = await webSocket.ReceiveAsync(new ArraySegment<byte>(receiveBuffer, count, 1024 - count), CancellationToken.None);
                            count += receiveResult.Count;
                        }

                        var receivedString = Encoding.UTF8.GetString(receiveBuffer, 0, count);
                        string echoString = "{\"response\":\"unknown\"}";

                        // Any text containing "register", in any case, is answered with
                        // "registered", and everything else with "unknown". Each message gets one
                        // reply.
                        if (receivedString.ToLower().Contains("register"))
                        {
                            echoString = "{\"response\":\"registered\"}";
                        }

                        ArraySegment<byte>outputBuffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(echoString));                    
                        await webSocket.SendAsync(outputBuffer, WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine("Websocket Exception: {0}", e);
            }
            finally
            {
                if (webSocket != null)
                {
                    // Removes every entry that is no longer Open, which covers this socket once it
                    // has closed, and then disposes the socket.
                    Clean_wslist();
                    webSocket.Dispose();
                }
            }
        }

        /// <summary>
        /// On a duplicate key, the new socket replaces the stored one only when the stored one is
        /// no longer Open. Otherwise the existing entry is kept.
        /// </summary>
        private static void Add_to_wslist(string id, WebSocket ws)
        {
            lock (wslist)
            {
                if (!wslist.ContainsKey(id))
                {
                    wslist.Add(id, ws);
                }
                else
                {
                    if (wslist[id].State != WebSocketState.Open)
                    {
                        wslist[id] = ws;
                    }
                }
            }
        }
        private static void Clean_wslist()
        {
            lock (wslist)
            {
                // Keys are gathered first and removed afterwards, because removing from a
                // Dictionary while enumerating it throws InvalidOperationException.
                List<string> wsrem = new List<string>();
                foreach (string id in wslist.Keys)
                {
                    WebSocket ws;
                    ws = wslist[id];
                    if (ws.State != WebSocketState.Open)
                    {
                        wsrem.Add(id);
                    }
                }
                foreach (string id in wsrem)
                {
                    wslist.Remove(id);
                }
            }
        }

        /// <summary>
        /// A fire-and-forget wrapper for callers that cannot await. Send failures are caught inside
        /// NotifyWebSocketClient.
        /// </summary>
        internal static async void NotifyWebSocketClient_PriorityChanged()
        {
            await NotifyWebSocketClient("{ \"message\":\"prioritychanged\"}");
        }
        internal static async Task NotifyWebSocketClient(string message)
        {
            ArraySegment<byte> outputBuffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));

            List<WebSocket> sockets;
            // The sockets are copied under the lock so the awaited sends run without holding it. A
            // socket added after the copy misses this message.
            lock (wslist)
            {
                sockets = wslist.Values.ToList();
            }
            foreach (WebSocket webSocket in sockets)
            {
                // Sockets are sent to one after another. A failed send is logged and does not stop
                // the rest.
                if (webSocket.State == WebSocketState.Open)
                {
                    try
                    {
                        await webSocket.SendAsync(outputBuffer, WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLine("Websocket Exception: {0}", e);
                    }
                }
            }
        }
        #endregion
       
        /// <summary>
        /// Any status code must be set before this call, because writing the body sends the
        /// headers. Every response is labelled JSON, even a plain body like "OK". Closing the
        /// output stream completes the response.
        /// </summary>
        internal static void SendResponse(HttpListenerContext context, string responsestring)
        {
            byte[] respstrbyte = Encoding.UTF8.GetBytes(responsestring);

            context.Response.AddHeader("Access-Control-Allow-Origin", "*");
            context.Response.AddHeader("Content-Type", "application/json");
            context.Response.ContentLength64 = respstrbyte.Length;
            context.Response.OutputStream.Write(respstrbyte, 0, respstrbyte.Length);
            context.Response.OutputStream.Close();
        }

        /// <summary>
        /// Abort closes the listener and drops pending requests. Clearing the shared list stops
        /// notifications for every instance, but the open sockets themselves are not closed here.
        /// </summary>
        public void Stop()
        {
            run = false;
            listener.Abort();
            lock (wslist)
            {
                wslist.Clear();
            }
        }
    }

    class PostRequestHandler
    {
        /// <summary>
        /// The whole context is forwarded, including its unread body and the open response.
        /// </summary>
        internal static void Process(HttpListenerContext context)
        {
            BusylightManager.BusylightManager.ExternalMessageReceived(context);
        }
    }
}
