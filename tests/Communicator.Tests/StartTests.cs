/*
 * Tests startup: login, the functions and context it loads, the about window's connection texts
 * and reconnect, call events reaching a phone, saving state templates, and changing the default
 * phone. xUnit builds a new instance for each fact, so the constructor's Fresh() runs before every
 * test. Most facts read the state left by login through the Session members, then act and check
 * the shared GlobalProperty, Context or the server Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Communicator.Commands;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using ViewModels.Messages;
using Xunit;
using static Communicator.Tests.Session;

namespace Communicator.Tests
{
    /// <summary>
    /// The start: locator, login, context load and the session's connections.
    /// </summary>
    public class StartTests
    {
        public StartTests()
        {
            Fresh();
        }

        [Fact]
        public void LoginLoadsFunctionsAndContext()
        {
            var functions = Locator.FunctionsViewModel;

            Assert.Contains(Functions.SwitchboardView, GlobalProperty.CurrentFunctions);
            Assert.True(functions.EmployeeStateAccess);
            Assert.True(functions.CallerHistoryAccess);
            Assert.True(functions.CanSeeAllTalkAccess);
            Assert.False(functions.ChatAccess);
            Assert.Equal("Communicator Pro", GlobalProperty.Title);
            // The first four progress values step by five up to 100.
            Assert.Equal(new[] { 85, 90, 95, 100 }, Progress.Take(4));
            Assert.Equal("Alice Andersen", Alice.Name);
            Assert.Equal("201", Alice.DefaultExtension.Extension);
            // With the default extension 201, login leaves a LoggingCommandCenter in place and the
            // phone connected.
            Assert.IsType<LoggingCommandCenter>(GlobalProperty.CommandCenter);
            Assert.True(GlobalProperty.ConnectionToPhone);
            Assert.Equal(3, Context.DataContext.Groups.OfType<CompanyLocationNode>().Count());

            // A second login still returns a result and leaves the title unchanged.
            Assert.NotNull(Context.CommunicatorHandler.Login());
            Assert.Equal("Communicator Pro", GlobalProperty.Title);

            var raised = new List<string>();
            functions.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            functions.LoadFunctions(Data.GetFunctions(1));
            // Assert.Subset requires all four names to appear among the raised names; other names
            // may appear too, and the HashSet drops repeats.
            Assert.Subset(new HashSet<string>(raised), new HashSet<string> { "StateHistoryAccess", "BlindTakeCall", "CompanySMS", "DNDPauseSettings" });
        }

        [Fact]
        public void AWrongPasswordLogsNobodyIn()
        {
            GlobalProperty.Password = "wrong";
            try
            {
                Assert.Null(Context.CommunicatorHandler.Login());
                Assert.False(Context.CommunicatorHandler.LoggedIn);
            }
            finally
            {
                // Restored in finally, so a failing assertion cannot leave the wrong password on
                // the shared GlobalProperty.
                GlobalProperty.Password = Password;
            }
        }

        [Fact]
        public void AboutWindowShowsConnectionsAndReconnects()
        {
            var about = Locator.AboutWindowViewModel;
            Assert.Equal("localhost", about.AsteriskServiceConnection);
            Assert.Equal("localhost", about.CommunicatorServiceConnection);
            Assert.Equal("localhost", about.ChatServiceConnection);
            Assert.Equal("13", about.InternalAsteriskVersion);
            GlobalProperty.WlCompany = "Nordlys";
            Assert.Equal("Copyright Nordlys © " + DateTime.Now.Year, about.CopyRightText);

            // A Disconnected status message for the Asterisk service alone switches that
            // connection's text to "Disconnected".
            Messenger.Default.Send(new ConnectionStatusMessage { ServiceType = ServiceType.Asterisk, ConnectionStatus = ConnectionStatus.Disconnected });
            Assert.Equal("Disconnected", about.AsteriskServiceConnection);

            Select(GlobalProperty, () =>
            {
                about.RefreshConnectionsCommand.Execute(null);
                // Polls until reconnection has finished and the refresh command can run again.
                Assert.True(WaitUntil(() => about.ReconnectionCompleted && about.RefreshConnectionsCommand.CanExecute(null)));
            }, true, true);
            // After the refresh, the Asterisk text is back to localhost, the last progress value
            // is 100 and calls can be made again.
            Assert.Equal("localhost", about.AsteriskServiceConnection);
            Assert.Equal(100, Progress.Last());
            Assert.True(PhoneControl.MakeCall("12345678"));
        }

        [Fact]
        public void CallEventsShowOnThePhone()
        {
            var phone = Phone("201");
            // The returned call supplies the channel used for the hang-up below.
            var call = Pbx.RingExtension("201", "33445566");

            var talkItem = Assert.Single(phone.TalkItems);
            Assert.Equal(EnumCallStatus.Ringing, talkItem.CallStatus);
            Assert.Equal("33445566", talkItem.OtherNumber);
            Assert.Equal(EnumCallStatus.Ringing, Alice.CallStatus);

            Pbx.HangupCall(1, call.A.Channel);
            // The hang-up removes the talk item and returns Alice to available.
            Assert.Empty(phone.TalkItems);
            Assert.Equal(EnumCallStatus.available, Alice.CallStatus);
        }

        [Fact]
        public void StateTemplatesAreSaved()
        {
            var template = GlobalProperty.PrivateStateTemplateCollection.First();
            // Renames the first private template in memory; SaveStateTemplates must send the
            // change to the server, where Data reads it back by ID.
            template.DTO.Name = "Swimming";

            GlobalProperty.SaveStateTemplates();

            Assert.Contains(Data.GetStateTemplates(1, 1), t => t.ID == template.DTO.ID && t.Name == "Swimming");
        }

        [Fact]
        public void TheServerLearnsTheNewDefaultPhone()
        {
            // Choosing 211 updates Alice's default extension on the server and the company's
            // numeric Extension, and switches to a different command center type than the one used
            // for 201.
            UsePhone("211");

            Assert.Equal("211", Data.GetEmployees(1).First(e => e.ID == 1).DefaultExtension);
            Assert.Equal(211, Context.CurrentSettings.CurrentCompany.Extension);
            Assert.IsType<YeaLinkCommandCenter>(GlobalProperty.CommandCenter);
        }
    }
}
