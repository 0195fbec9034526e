/*
 * Tests WebServiceClientBase and its response classes on plain XML and over a loopback HTTP
 * listener. TestRequest uses the base request template unchanged, TestResponse reads a Create
 * reply after the base class has read the common Response node, and TestClient exposes the
 * protected Execute. Execute posts the request to the token's address and path and hands the
 * answer to the response's Process. It keeps the session token the service returns on the token
 * and turns a failed connection into an error on the client.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Silver.Security;
using Silver.WebServices;

namespace Silver.BusinessControllers.Tests.WebServices
{
    public class WebServiceClientBaseTests
    {
        private class TestRequest : WebServiceRequestBase
        {
        }

        // Reads an entity answer the way the first commit's EntityWebServiceResponseBase does.
        private class TestResponse : WebServiceResponseBase
        {
            /// <summary>
            /// Returns false only when the base check fails or the Create node is missing; errors
            /// listed under Create go to operationErrors, and the answer still counts as processed.
            /// </summary>
            public override bool Process(XmlDocument responseDoc)
            {
                if (!base.Process(responseDoc)) return false;
                XmlNode xnOperation = responseDoc.DocumentElement.SelectSingleNode("Response/Message/BusinessEntity/Create");
                if (xnOperation == null)
                {
                    responseErrors.Add(new Silver.Core.Error("Create node is missing."));
                    return false;
                }
                foreach (XmlNode xnError in xnOperation.SelectNodes("Errors/Error")) operationErrors.Add(new Silver.Core.Error(xnError.InnerText));
                return true;
            }
        }

        private class TestClient : WebServiceClientBase
        {
            public TestClient(SilverWebServiceToken token) : base(token) { }
            /// <summary>
            /// Execute is protected, so the tests reach it through this wrapper.
            /// </summary>
            public bool Run(WebServiceRequestBase request, WebServiceResponseBase response) => Execute(request, response);
        }

        /// <summary>
        /// Minimal successful Create reply; its session token S1 is what the client is expected to
        /// keep.
        /// </summary>
        private const string Success = "<SilverWebService><Response><Authentication sessionToken=\"S1\"/><Message><BusinessEntity name=\"User\" performedOperation=\"Create\"><Create executionResult=\"true\" lastID=\"7\"/></BusinessEntity></Message></Response></SilverWebService>";

        [Fact]
        public void TemplateHoldsEveryPathTheRequestsSelect()
        {
            // Each path is a node the request code selects, so the template must already hold it
            // or that selection would find nothing.
            XmlElement root = new TestRequest().RequestDocument().DocumentElement;
            string consumer = "Request/Authentication/Consumer/";
            foreach (string path in new[] { "@name", "Request/Authentication/@sessionToken", "Request/Context/@instanceNumber", "Request/Context/@instanceKey",
                consumer + "Username", consumer + "Password", consumer + "UserType", consumer + "UserID", consumer + "PasswordReset", consumer + "Email", consumer + "LogID",
                consumer + "ConsumerKey", consumer + "UserKey", consumer + "ClientIPAddress", consumer + "ServerIPAddress", consumer + "Solution",
                "Request/Authentication/ConsumerUser/Username", "Request/BusinessEntity/@name", "Request/BusinessEntity/@id" })
            {
                // The path doubles as the failure message, naming the missing node.
                Assert.True(root.SelectSingleNode(path) != null, path);
            }
        }

        /// <summary>
        /// Processing and errors are separate outcomes: a Create that reports an error is still
        /// processed and lists its error, while a Response-level error or a missing Response node
        /// fails processing. Errors joins every message with a bar.
        /// </summary>
        [Theory]
        [InlineData(Success, true, "")]
        [InlineData("<SilverWebService><Response><Message><BusinessEntity><Create executionResult=\"false\"><Errors><Error>Name is required</Error></Errors></Create></BusinessEntity></Message></Response></SilverWebService>", true, "Name is required")]
        [InlineData("<SilverWebService><Response><Errors><Error>Unknown session</Error></Errors></Response></SilverWebService>", false, "Unknown session")]
        [InlineData("<SilverWebService/>", false, "WebServiceResponseBase: Response node is missing.")]
        public void ProcessReadsAnswersAndTheirErrors(string answer, bool processed, string errors)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(answer);
            TestResponse response = new TestResponse();

            Assert.Equal(processed, response.Process(doc));
            Assert.Equal(errors, string.Join("|", response.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void ResponsesReadTheirRepliesAndFailOnAnErrorReply()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<SilverWebService><Response><Message><BusinessEntity name=\"\" performedOperation=\"ExtendedMethod\"><ExtendedMethod executionResult=\"true\"><Properties><Property propertyName=\"successUrl\" propertyValue=\"ok.aspx\"/><Property propertyName=\"failureUrl\" propertyValue=\"no.aspx\"/></Properties></ExtendedMethod></BusinessEntity></Message></Response></SilverWebService>");
            // The reply's successUrl and failureUrl properties are copied onto the method object
            // passed in.
            BusinessControllerExtendedMethod method = new BusinessControllerExtendedMethod();
            Assert.True(new ExtendedMethodWebServiceResponse(method).Process(doc));
            Assert.Equal(("ok.aspx", "no.aspx"), (method.SuccessUrl, method.FailureUrl));

            // The same error-only reply must also fail the lookup and extended-retrieve responses.
            doc.LoadXml("<SilverWebService><Response><Errors><Error>Unknown session</Error></Errors></Response></SilverWebService>");
            Assert.False(new LookUpWebServiceResponse("SilverUserTypes", new System.Data.DataSet()).Process(doc));
            Assert.False(new ExtendedRetrieveWebServiceResponse(null).Process(doc));
        }

        [Fact]
        public async Task ExecutePostsTheRequestAndKeepsTheSessionTheServiceAnswers()
        {
            // The server task accepts exactly two requests, one per Run. It checks that each is a
            // POST to the token's path, keeps its XML and answers with Success.
            int port = FreePort();
            List<XmlDocument> received = new List<XmlDocument>();
            using HttpListener listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task server = Task.Run(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = listener.GetContext();
                    Assert.Equal("POST", context.Request.HttpMethod);
                    Assert.Equal("/svc/Operate", context.Request.Url.AbsolutePath);
                    XmlDocument doc = new XmlDocument();
                    doc.Load(context.Request.InputStream);
                    received.Add(doc);
                    byte[] body = Encoding.UTF8.GetBytes(Success);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });

            // Base address and path combine into the URL the listener checks; UserType and the
            // WebrequestContext instance number must reach the second request.
            SilverWebServiceToken token = new SilverWebServiceToken("SilverCentral", $"http://127.0.0.1:{port}", "/svc/Operate") { UserType = "Partner" };
            TestClient client = new TestClient(token) { WebrequestContext = new WebrequestContext("12", "key") };

            // The first request goes out before any session exists; after it the token holds S1
            // from the answer, and the second request sends it back.
            Assert.True(client.Run(new TestRequest(), new TestResponse()));
            Assert.Equal("S1", token.SessionToken);
            Assert.True(client.Run(new TestRequest(), new TestResponse()));
            // Awaiting the server task rethrows any assertion that failed inside it, and received
            // is read only after the task completes; WaitAsync ends the wait after five seconds
            // instead of hanging.
            await server.WaitAsync(TimeSpan.FromSeconds(5));

            Assert.Equal("", received[0].SelectSingleNode("//Authentication/@sessionToken").Value);
            Assert.Equal("S1", received[1].SelectSingleNode("//Authentication/@sessionToken").Value);
            Assert.Equal("SilverCentral", received[1].SelectSingleNode("//Consumer/Solution").InnerText);
            Assert.Equal("Partner", received[1].SelectSingleNode("//Consumer/UserType").InnerText);
            Assert.Equal("12", received[1].SelectSingleNode("//Context/@instanceNumber").Value);
            Assert.Empty(client.Errors);
        }

        [Fact]
        public void ExecuteTurnsAnUnreachableServiceIntoAnError()
        {
            // FreePort's port has already been released, so nothing listens there and the
            // connection fails.
            SilverWebServiceToken token = new SilverWebServiceToken("SilverCentral", $"http://127.0.0.1:{FreePort()}", "/svc/Operate");
            TestClient client = new TestClient(token);

            Assert.False(client.Run(new TestRequest(), new TestResponse()));
            Assert.Single(client.Errors);
            // The failed call records exactly one error and leaves the session token empty.
            Assert.Equal("", token.SessionToken);
        }

        /// <summary>
        /// Binding port 0 lets the system pick a free loopback port, which is read back and
        /// released for the caller to use.
        /// </summary>
        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
