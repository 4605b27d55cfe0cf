/*
 * Integration tests for the HTTP JSON API. Each test instance picks a free loopback port, starts
 * the HTTP server on it and runs BusylightManager.processqueue on a background thread. Each test
 * then posts a body with an "action" field and checks the reply text. BusylightManager's static
 * state (prios, queuerunning) is shared, so tests add their own priority rules, and Dispose stops
 * the worker and resets the flag. A request that carries an Origin header needs the http_token
 * header.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using melsaTor.Model;
using BM = melsaTor.BusylightManager.BusylightManager;

namespace melsaTor.Tests
{
    /// <summary>
    /// The HTTP server on a free loopback port, with the command queue worker running as Start()
    /// runs it. Callers on loopback send no token.
    /// </summary>
    public class HttpApiTests : TestState
    {
        readonly string uri;
        readonly HttpServer.HttpServer server;
        /// <summary>
        /// Background, so a worker that is still running cannot keep the test process alive.
        /// </summary>
        readonly Thread worker = new Thread(BM.processqueue) { IsBackground = true };
        readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public HttpApiTests()
        {
            // Port 0 lets the OS choose a free port; the probe is stopped so the HTTP server can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            uri = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            server = new HttpServer.HttpServer(uri);
            worker.Start();
        }

        /// <summary>
        /// The server stops first so no new requests arrive. Clearing the static queuerunning flag
        /// and joining waits for the worker to leave its loop. The flag is then set back, because
        /// the next test's worker reads the same static field.
        /// </summary>
        public override void Dispose()
        {
            client.Dispose();
            server.Stop();
            BM.queuerunning = false;
            worker.Join();
            BM.queuerunning = true;
            base.Dispose();
        }

        /// <summary>
        /// Blocks on the results and returns the body whatever the status code.
        /// </summary>
        string Post(string body)
        {
            return client.PostAsync(uri, new StringContent(body, Encoding.UTF8, "application/json")).Result
                .Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void AboutOverLoopbackNeedsNoToken()
        {
            string json = Post("{\"action\":\"about\"}");

            Assert.Contains("\"programname\":\"melsaTor\"", json);
            Assert.Contains("HTTP Version: [internal]", json);
        }

        [Fact]
        public void BusylightDevicesListsTheAttachedLights()
        {
            string json = Post("{\"action\":\"busylightdevices\"}");

            // Splitting on the property name and skipping the first piece leaves one piece per
            // occurrence. With BUSYLIGHT_DEVICES unset, the stub attaches exactly one light,
            // "busylight-1".
            Assert.Single(json.Split(new[] { "HIDDevicePath" }, StringSplitOptions.None).Skip(1));
            Assert.Contains("\"HIDDevicePath\":\"busylight-1\"", json);
        }

        [Fact]
        public void PriorityListGivesTheRulesInOrder()
        {
            // The rules are added with prio 6 first. The reply is expected to list prio 3 first,
            // so it is ordered by prio and not by insertion. The json argument shows the reply
            // when the assertion fails.
            BM.prios.Add(new Priority { prio = 6, sender = "Manual Changer" });
            BM.prios.Add(new Priority { prio = 3, sender = "HTTP", eventtype = "Presence" });

            string json = Post("{\"action\":\"prioritylist\"}");

            Assert.True(json.IndexOf("\"prio\":3") < json.IndexOf("\"prio\":6"), json);
            Assert.DoesNotContain("datasourceproperty", json);
        }

        [Fact]
        public void CurrentPresenceGivesTheCallersAndTheRunningCommand()
        {
            // The Outlook rule has prio 1 and the HTTP rule has prio 3. For sender HTTP, mycommand
            // is that sender's own rule, and runningcommand is the prio 1 rule, so a lower number
            // ranks higher.
            Running(1, "Outlook", "In a Meeting");
            Running(3, "HTTP", "Busy");

            string json = Post("{\"action\":\"currentpresence\",\"sender\":\"HTTP\"}");

            Assert.Contains("\"mycommand\":{\"sender\":\"HTTP\",\"eventtype\":\"Presence\",\"eventname\":\"Busy\"", json);
            Assert.Contains("\"runningcommand\":{\"sender\":\"Outlook\",\"eventtype\":\"Presence\",\"eventname\":\"In a Meeting\"", json);
        }

        /// <summary>
        /// An empty body and malformed JSON both get a fixed text reply instead of no answer.
        /// </summary>
        [Theory]
        [InlineData("", "No message sent!")]
        [InlineData("{ not json", "{ \"response\": \"GENERAL ERROR\"}")]
        public void EveryPostIsAnswered(string body, string expected)
        {
            Assert.Equal(expected, Post(body));
        }

        [Fact]
        public void PostFromAWebPageNeedsTheToken()
        {
            // A null token adds no header and the request gets 401. The configured
            // BLPropertyBase.http_token gets the normal "about" reply.
            Assert.Equal(HttpStatusCode.Unauthorized, PostFromPage(null).StatusCode);
            Assert.Contains("\"programname\":\"melsaTor\"", PostFromPage(BLPropertyBase.http_token).Content.ReadAsStringAsync().Result);
        }

        HttpResponseMessage PostFromPage(string token)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, uri) { Content = new StringContent("{\"action\":\"about\"}") };
            request.Headers.Add("Origin", "http://example.test");
            if (token != null) request.Headers.Add("http_token", token);
            return client.SendAsync(request).Result;
        }

        [Fact]
        public void PreflightAllowsPostWithTheTokenHeader()
        {
            // The preflight must answer 204 and allow POST. It must also allow exactly the
            // http_token header that PostFromPage sends.
            var request = new HttpRequestMessage(HttpMethod.Options, uri);
            request.Headers.Add("Origin", "http://example.test");

            HttpResponseMessage response = client.SendAsync(request).Result;

            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
            Assert.Contains("POST", response.Headers.GetValues("Access-Control-Allow-Methods").Single());
            Assert.Equal("http_token", response.Headers.GetValues("Access-Control-Allow-Headers").Single());
        }

        /// <summary>
        /// Adds an enabled rule whose status is already set with event type "Presence". The
        /// currentpresence reply echoes this status.
        /// </summary>
        static void Running(int prio, string sender, string eventname)
        {
            var p = new Priority { prio = prio, sender = sender, enabled = true };
            p.blstatus.ActualEventType = "Presence";
            p.blstatus.ActualEventName = eventname;
            p.blstatus.status_set = true;
            BM.prios.Add(p);
        }
    }
}
