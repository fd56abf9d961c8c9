/*
 * Checks the state GlobalProperty keeps during the session: the password as stored in user
 * settings, the message and state templates, configured web requests, company changes, call
 * readiness, the redial text and logging. Every test begins with Fresh. Tests that change the
 * shared password, autologin, Messenger handlers or company put them back in finally blocks. The
 * web request tests start an HttpListener on a free local port. The logging tests read the local
 * log file and the data service's LogEvents list.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using BackendService.Contracts.Enums.RunProgramSettings;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using Models.ExtensionClasses;
using Models.Interfaces;
using Models.Settings;
using ViewModels.Handlers;
using ViewModels.Messages;
using Xunit;
using static Communicator.Tests.Session;

namespace Communicator.Tests
{
    /// <summary>
    /// The session state GlobalProperty keeps for the views.
    /// </summary>
    public class SessionStateTests
    {
        public SessionStateTests()
        {
            Fresh();
        }

        [Fact]
        public void ThePasswordIsKeptEncrypted()
        {
            // The registered settings object; writes made through it and through GlobalProperty
            // show up on each other in the checks below.
            var userSettings = SimpleIoc.Default.GetInstance<IUserSettings>();
            try
            {
                // Stored as base64 and read back as the plain text.
                GlobalProperty.Password = "secret";
                string encrypted = userSettings.Password;
                Assert.True(encrypted.IsBase64());
                Assert.Equal("secret", GlobalProperty.Password);

                // A value that is not base64 is read as it is and is then held encrypted.
                userSettings.Password = "plain text!";
                Assert.Equal("plain text!", GlobalProperty.Password);
                Assert.True(userSettings.Password.IsBase64());
                Assert.Equal("plain text!", GlobalProperty.Password);

                // A base64 value that does not decrypt reads as null and clears the stored value.
                userSettings.Password = "QUJDRA==";
                Assert.Null(GlobalProperty.Password);
                Assert.Null(userSettings.Password);

                // An empty password is stored empty.
                GlobalProperty.Password = "";
                Assert.Equal("", userSettings.Password);
                // The value captured at the start also reads as null here.
                userSettings.Password = encrypted;
                Assert.Null(GlobalProperty.Password);

                // Autologin is kept along with the username, as fresh UserSettings instances read
                // both back.
                GlobalProperty.Autologin = true;
                Assert.Equal(("alice", true), (new UserSettings().Username, new UserSettings().Autologin));
            }
            finally
            {
                // Restored so later tests keep the session's login values.
                GlobalProperty.Autologin = false;
                GlobalProperty.Password = Password;
            }
        }

        [Fact]
        public void TemplatesAreSplitAndTheFirstBecomesDefault()
        {
            var setting = Context.CurrentSettings.EmployeeSetting;
            // After Fresh the default template is ID 1, and the templates are split into
            // location-based, private state and global state lists.
            Assert.Equal(1, setting.DefaultMessageTemplateID);
            Assert.Equal(new[] { 1, 2, 3, 4 }, GlobalProperty.LocationBasedMessageTemplates.Select(t => t.DTO.ID));
            Assert.Equal(new[] { "School run", "Gym" }, GlobalProperty.PrivateStateTemplateCollection.Select(t => t.Name));
            Assert.Equal(new[] { "Meeting", "Lunch" }, GlobalProperty.GlobalStateTemplateCollection.Select(t => t.Name));

            // Marking the last template as default while no default ID is set leaves the ID null.
            setting.DefaultMessageTemplateID = null;
            GlobalProperty.MessageTemplates.Last().DTO.IsDefault = true;
            GlobalProperty.RaisePropertyChangedMessageTemplate();
            Assert.Null(setting.DefaultMessageTemplateID);
        }

        /// <summary>
        /// Target type for deserializing the JSON reply.
        /// </summary>
        private class Created
        {
            public int Id { get; set; }
        }

        private static HttpListener Listen(out string url)
        {
            // Port 0 lets the system pick a free port; the socket is closed again so HttpListener
            // can take that port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            url = "http://127.0.0.1:" + port + "/hook";
            var listener = new HttpListener();
            // The prefix covers the root, so the /hook path is served.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            return listener;
        }

        [Fact]
        public async Task AConfiguredWebRequestIsSentAndItsReplyRead()
        {
            using (var listener = Listen(out string url))
            {
                // Handles one request: it reads the body, replies 201 with a JSON body, and
                // returns the method, path, X-Ticket header and body for the assertion. Disposing
                // the writer closes the output stream, which ends the response.
                var served = listener.GetContextAsync().ContinueWith(t =>
                {
                    var request = t.Result.Request;
                    string body = new StreamReader(request.InputStream).ReadToEnd();
                    t.Result.Response.StatusCode = 201;
                    using (var writer = new StreamWriter(t.Result.Response.OutputStream)) writer.Write("{\"Id\": 5}");
                    return request.HttpMethod + " " + request.Url.AbsolutePath + " " + request.Headers["X-Ticket"] + " " + body;
                });

                // The header text X-Ticket:42 becomes a request header.
                var result = await GlobalProperty.RunConfiguredWebRequestAsync<Created>(new WebRequestInfo(url, "X-Ticket:42", "hello", WebRequestMethodType.Post));

                Assert.Equal("POST /hook 42 hello", await served);
                // 201 maps to Created; Content is the raw reply and Result is its deserialized
                // form.
                Assert.Equal((HttpStatusCode.Created, "{\"Id\": 5}", 5), (result.StatusCode.Value, result.Content, result.Result.Id));
                Assert.True(result.IsSuccess);
            }
        }

        [Fact]
        public async Task AServerThatDoesNotAnswerTimesOut()
        {
            using (var listener = Listen(out string url))
            {
                // The listener is started but never asked for a context, so no reply comes and the
                // request ends by timeout with no status code.
                var result = await GlobalProperty.RunConfiguredWebRequestAsync(new WebRequestInfo(url, null, null, WebRequestMethodType.Get));

                Assert.True(result.IsTimeout);
                Assert.False(result.IsSuccess);
                Assert.Null(result.StatusCode);
            }
        }

        [Fact]
        public void ChoosingACompanyClearsTheSearchAndTheOverview()
        {
            var receiver = new object();
            var received = new System.Collections.Generic.List<string>();
            Messenger.Default.Register<ChangeCurrentCompanyMessage>(receiver, m => received.Add("change"));
            Messenger.Default.Register<OverviewClearAllMessage>(receiver, m => received.Add("clear"));
            Messenger.Default.Register<OverviewCloseMessage>(receiver, m => received.Add("close"));
            try
            {
                // The stored ID starts as null so the switch to company 7 can be seen setting it.
                Context.CurrentSettings.EmployeeSetting.CurrentCompanyID = null;
                GlobalProperty.SearchTxt = "an";

                // A switch clears the search text, stores the new ID and sends the change, clear
                // and close messages, in that order.
                GlobalProperty.CurrentCompany = new Company { Id = 7 };
                Assert.Equal("", GlobalProperty.SearchTxt);
                Assert.Equal(7, Context.CurrentSettings.EmployeeSetting.CurrentCompanyID);
                Assert.Equal(new[] { "change", "clear", "close" }, received);

                // With the overview set to open on startup, the next switch sends only the change
                // message and the stored ID stays 7.
                Context.CurrentSettings.CurrentCompany.Overview.OpenOnStartup = true;
                GlobalProperty.CurrentCompany = Context.DataContext.Companies.First();
                Assert.Equal(7, Context.CurrentSettings.EmployeeSetting.CurrentCompanyID);
                Assert.Equal(new[] { "change", "clear", "close", "change" }, received);
            }
            finally
            {
                Messenger.Default.Unregister(receiver);
                // Switches back to the first company for later tests.
                GlobalProperty.CurrentCompany = Context.DataContext.Companies.First();
            }
        }

        [Fact]
        public void CallReadinessVirtualizingAndRedial()
        {
            var setting = Context.CurrentSettings.EmployeeSetting;
            // RaiseIsVirtualizing is called after each setting change so IsVirtualizing is read
            // again; ForceOn and Auto give true here, and ForceOff gives false.
            setting.VirtualizingOption = EnumRunOptions.ForceOn;
            GlobalProperty.RaiseIsVirtualizing();
            Assert.True(GlobalProperty.IsVirtualizing);
            setting.VirtualizingOption = EnumRunOptions.Auto;
            GlobalProperty.RaiseIsVirtualizing();
            Assert.True(GlobalProperty.IsVirtualizing);
            setting.VirtualizingOption = EnumRunOptions.ForceOff;
            GlobalProperty.RaiseIsVirtualizing();
            Assert.False(GlobalProperty.IsVirtualizing);

            Assert.True(GlobalProperty.CanMakeACall);
            // With no phone connection and an offline status, the user can neither make a call nor
            // is ready for one. Active knock-on alone allows a call, and the lunch break status
            // makes both true.
            GlobalProperty.ConnectionToPhone = false;
            Alice.CallStatus = EnumCallStatus.offline;
            Assert.False(GlobalProperty.CanMakeACall);
            Assert.False(GlobalProperty.IsCallReady);
            Context.CurrentSettings.CurrentCompany.KnockOnIsActive = true;
            Assert.True(GlobalProperty.CanMakeACall);
            Context.CurrentSettings.CurrentCompany.KnockOnIsActive = false;
            Alice.CallStatus = EnumCallStatus.lunch_break;
            Assert.True(GlobalProperty.CanMakeACall);
            Assert.True(GlobalProperty.IsCallReady);

            GlobalProperty.RedialNumber = "123";
            // The getter puts a marked Redial key before the number, and StaticTranslations turns
            // that key into the translated word.
            Assert.Equal("|#DM#|Redial|#DM#| 123", GlobalProperty.RedialNumber);
            Assert.Equal("Genkald 123", StaticTranslations.Instance.Translate(GlobalProperty.RedialNumber));
        }

        [Fact]
        public void EntriesReachTheLocalAndCentralLogs()
        {
            // The local log file is named by today's date as yyyyMMdd.
            string log = Path.Combine(Logger.LogPath, DateTime.Now.ToString("yyyyMMdd") + ".log");
            Logger.LogError(new Exception("outer", new InvalidOperationException("inner")), "nested");
            string written = File.ReadAllText(log);
            Assert.Contains("NOTE: nested", written);
            // Nested exceptions are written with their level number; carriage returns are removed
            // so the check does not depend on the newline style.
            Assert.Contains("Exception level 2\nType: InvalidOperationException\nMessage: inner", written.Replace("\r", ""));

            // Info entries also reach the central log, with level Information.
            Logger.LogInfo("hello");
            Assert.Equal(("Information", "hello"), (Data.LogEvents.Last().Level, Data.LogEvents.Last().Message));
        }

        [Fact]
        public void TheFatalEventCarriesItsException()
        {
            Logger.LogFatal(new InvalidOperationException("fatal"));
            var logged = Data.LogEvents.Last();
            Assert.Equal(("Fatal", "fatal"), (logged.Level, logged.Message));
            // The exception is sent as text starting with its full type name and message.
            Assert.StartsWith("System.InvalidOperationException: fatal", logged.Exception);
        }

        [Fact]
        public void ASecondLoginLeavesOneLogger()
        {
            // Logging in again and then sending one LoggerMessage must add exactly one event.
            Assert.NotNull(Context.CommunicatorHandler.Login());
            int before = Data.LogEvents.Count;
            Messenger.Default.Send(new LoggerMessage { Exception = new Exception("once"), Note = "after a second login" });
            Assert.Equal(before + 1, Data.LogEvents.Count);
        }
    }
}
