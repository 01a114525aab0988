/*
 * Runs the service against a JSON state file written by the tests and checks its HTTP endpoints,
 * its AI pool, the events it sends, its update check, its localized texts and its console start.
 * One fixture per class sets the state file, points FSCONNECT_STATE at it, initializes
 * MsfsManager.Instance and serves the attribute routes through an in-memory HttpServer. The tests
 * share that state file and manager, so a test that rewrites the file restores all four objects
 * before it ends.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Xunit;

namespace FsConnectService.Tests
{
    /// <summary>
    /// Runs MsfsManager against the simulator stand-in, with a state file that the tests write, and serves the
    /// controllers in memory as Program configures them.
    /// </summary>
    public class ServiceFixture
    {
        /// <summary>
        /// GetTempFileName creates an empty file, which is not valid JSON for RequestData, so the
        /// constructor fills it first.
        /// </summary>
        public readonly string StatePath = Path.GetTempFileName();
        public readonly HttpClient Client;

        public ServiceFixture()
        {
            WriteState(ServiceTests.User, ServiceTests.AiInRange, ServiceTests.AiOutOfRange, ServiceTests.AiWithoutModel);
            // Connect reads FSCONNECT_STATE each time it is called, so the variable must be set
            // before Init.
            Environment.SetEnvironmentVariable("FSCONNECT_STATE", StatePath);
            MsfsManager.Instance.Init();

            var config = new HttpConfiguration();
            // Without the XML formatter responses come back as JSON, which the string assertions
            // match literally.
            config.Formatters.Remove(config.Formatters.XmlFormatter);
            config.MapHttpAttributeRoutes();
            // HttpServer as the handler sends requests in memory with no port bound; the base
            // address only forms the URLs.
            Client = new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
            // The tests assert on data read from the state file, so they start only after this
            // pause.
            Thread.Sleep(1500);
        }

        /// <summary>
        /// Each argument is a "key": {...} member, so joining them with commas inside braces gives
        /// one object keyed by object id; RequestData parses each key as uint.
        /// </summary>
        public void WriteState(params string[] objects) => File.WriteAllText(StatePath, "{" + string.Join(",", objects) + "}");
    }

    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// IsUserSim marks the reference aircraft that distances are measured from.
        /// </summary>
        public const string User = @"""1"": { ""IsUserSim"": true, ""Title"": ""C172"", ""AtcModel"": ""C172"", ""PlaneLatitude"": 47.0, ""PlaneLongitude"": 8.0,
            ""AutopilotAirspeedHoldVar"": 120, ""AutopilotVerticalHoldValue"": 700, ""AutopilotFlightDirectorActive"": true }";
        /// <summary>
        /// 0.1 degree north of the user is about 11,120 m (0.1 × π/180 × 6,371,000); object 3 is
        /// about 55,600 m away and object 4 about 5,560 m but with an empty AtcModel, and getData
        /// is expected to list only this one.
        /// </summary>
        public const string AiInRange = @"""2"": { ""AtcModel"": ""A320"", ""PlaneLatitude"": 47.1, ""PlaneLongitude"": 8.0 }";
        public const string AiOutOfRange = @"""3"": { ""AtcModel"": ""B738"", ""PlaneLatitude"": 47.5, ""PlaneLongitude"": 8.0 }";
        public const string AiWithoutModel = @"""4"": { ""AtcModel"": """", ""PlaneLatitude"": 47.05, ""PlaneLongitude"": 8.0 }";

        private readonly ServiceFixture _service;

        public ServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        private string Get(string path, HttpStatusCode expected)
        {
            var response = _service.Client.GetAsync(path).Result;
            // The status is checked before the body is read, so a failure reports the status
            // rather than an odd body.
            Assert.Equal(expected, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        private HttpStatusCode Post(string body) =>
            _service.Client.PostAsync("update", new StringContent(body, Encoding.UTF8, "application/json")).Result.StatusCode;

        [Fact]
        public void GetData_ReturnsUserAircraftAndOnlyTrafficInRange()
        {
            string json = Get("getData", HttpStatusCode.OK);

            Assert.Contains(@"""Title"":""C172"",""Latitude"":47.0", json);
            Assert.Contains(@"""verticalSpeedBug"":700.0", json);
            Assert.Contains(@"""airSpeed"":120.0", json);
            Assert.Contains(@"""flightDirectOn"":true", json);
            // EndsWith pins Nearby as the last property with exactly one entry; Alt and Hdg are
            // 0.0 because Fill leaves fields with no matching state variable at their defaults.
            Assert.EndsWith(@"""Nearby"":[{""Lat"":47.1,""Lon"":8.0,""Alt"":0.0,""Hdg"":0.0}]}", json);
        }

        [Fact]
        public void AiPool_DropsAircraftUnseenForFiveSeconds()
        {
            // Only the user remains, so the AI aircraft are no longer seen from here on.
            _service.WriteState(User);
            try
            {
                Thread.Sleep(3000);
                // 3 s after removal object 2 must still be pooled; 7.5 s after it must be gone,
                // leaving margin either side of five seconds.
                Assert.Contains("47.1", Get("getData", HttpStatusCode.OK));
                Thread.Sleep(4500);
                Assert.EndsWith(@"""Nearby"":[]}", Get("getData", HttpStatusCode.OK));
            }
            finally
            {
                // Restoring all four objects and pausing lets later tests on the shared fixture
                // see the full state again.
                _service.WriteState(User, AiInRange, AiOutOfRange, AiWithoutModel);
                Thread.Sleep(1500);
            }
        }

        [Fact]
        public void Update_SendsKnownEventsAndRejectsOthers()
        {
            var simulator = new StringWriter();
            var console = Console.Out;
            // TransmitClientEvent writes to the console, so capturing Console.Out shows what the
            // simulator received; finally restores it even when the assertion fails.
            Console.SetOut(simulator);
            try
            {
                Assert.Equal(HttpStatusCode.OK, Post(@"{""Event"":""gearToggle"",""Value"":1}"));
                // The event name is the number because mapping by FsEventNameId stores the enum's
                // integer as text.
                Assert.Contains("sim event 674 with data 1", simulator.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal(HttpStatusCode.BadRequest, Post(@"{""Event"":""NoSuchEvent"",""Value"":1}"));
            // An empty body is rejected like an unknown event.
            Assert.Equal(HttpStatusCode.BadRequest, Post(""));
        }

        [Theory]
        [InlineData(@"{""version"": 2}", HttpStatusCode.OK, @"{""Available"":true}")]
        [InlineData(@"{""version"": 1}", HttpStatusCode.OK, @"{""Available"":false}")]
        [InlineData("not a version file", HttpStatusCode.InternalServerError, null)]
        public async Task CheckUpdate_ComparesServedVersionWithOwn(string versionFile, HttpStatusCode expected, string answer)
        {
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:7790/");
                listener.Start();
                // The request is left pending so the listener can accept it and answer with the
                // version file.
                var response = _service.Client.GetAsync("checkUpdate");
                var request = await listener.GetContextAsync();
                byte[] body = Encoding.UTF8.GetBytes(versionFile);
                request.Response.OutputStream.Write(body, 0, body.Length);
                // Closing the response finishes the body the service reads.
                request.Response.Close();

                Assert.Equal(expected, (await response).StatusCode);
                // A malformed version file is checked by status alone.
                if (answer != null)
                    Assert.Equal(answer, await (await response).Content.ReadAsStringAsync());
            }
        }

        [Theory]
        [InlineData("de-DE", "MSFS nicht verbunden")]
        [InlineData("fr-FR", "MSFS not connected")]
        public void Locale_FollowsUiCultureElseEnglish(string culture, string expected)
        {
            // Each culture runs in its own AppDomain, so whatever Locale keeps after a lookup
            // stays there; values cross through SetData and GetData because the callback takes no
            // arguments.
            var domain = AppDomain.CreateDomain(culture, null, AppDomain.CurrentDomain.SetupInformation);
            domain.SetData("culture", culture);
            domain.DoCallBack(ReadConnectionError);
            Assert.Equal(expected, domain.GetData("text"));
            AppDomain.Unload(domain);
        }

        private static void ReadConnectionError()
        {
            var previous = Thread.CurrentThread.CurrentUICulture;
            // The culture is restored after the lookup so the domain's thread is left as found.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo((string)AppDomain.CurrentDomain.GetData("culture"));
            AppDomain.CurrentDomain.SetData("text", Locale.Get("ErrorConn"));
            Thread.CurrentThread.CurrentUICulture = previous;
        }

        [Fact]
        public async Task Start_ShowsHeaderServesPortWithoutSimulatorAndEndsOnEnter()
        {
            // With FSCONNECT_STATE removed, Connect falls back to simstate.json in the temp
            // directory, where none is expected, so the service starts without a simulator.
            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FsConnectService.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetTempPath()
            };
            start.EnvironmentVariables.Remove("FSCONNECT_STATE");
            // Mono's self-host binds 7788 without SO_REUSEADDR: it can't start while an earlier run's connections wait out TIME_WAIT.
            for (int i = 0; i < 90 && IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                     .Any(c => c.LocalEndPoint.Port == 7788 && c.State == TcpState.TimeWait); i++)
                Thread.Sleep(1000);
            Process service;
            string output, line;
            // Mono's self-host now and then loses a race in its own channel listener, and opening the port fails with a
            // NullReferenceException; such a start is tried again.
            for (int attempt = 1; ; attempt++)
            {
                service = Process.Start(start);
                output = "";
                // The header is collected up to the line asking for ENTER.
                while ((line = service.StandardOutput.ReadLine()) != null && !line.Contains("ENTER"))
                    output += line + "\n";
                // After five attempts the last output is kept, whatever it holds.
                if (attempt == 5 || !output.Contains("Object reference not set"))
                    break;
                // Enter ends the failed run before the next attempt.
                service.StandardInput.WriteLine();
                service.WaitForExit();
            }
            using (service)
            {
                Assert.Contains("--- Init Error Details ---", output);
                Assert.Contains(Locale.Get("Title"), output);
                // The header line must be followed by one or more IPv4 addresses, one per line.
                Assert.Matches(@"Your ip address:\n(\d+\.\d+\.\d+\.\d+\n)+", output);
                var response = await new HttpClient().GetAsync("http://localhost:7788/getData");
                // Without a simulator getData answers 400 with the localized connection error.
                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                Assert.Contains(Locale.Get("ErrorConn"), await response.Content.ReadAsStringAsync());

                service.StandardInput.WriteLine();
                // Enter must end the process within ten seconds.
                Assert.True(service.WaitForExit(10000));
            }
        }
    }
}
