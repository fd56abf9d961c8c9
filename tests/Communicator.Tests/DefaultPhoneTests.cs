/*
 * Tests how the default phone decides the command center and whether the client connects to the
 * phone, where the connection method comes from, and what changes under the old status priority.
 * UsePhone switches the default phone, and the seed extensions differ in model: 211 gets the
 * Yealink center, 201 a logging center and 301 none.
 */
using System.IO;
using System.Linq;
using AsteriskService.Services.DTO;
using Communicator.Commands;
using Models;
using Xunit;
using static Communicator.Tests.Session;

namespace Communicator.Tests
{
    /// <summary>
    /// Choosing the phone calls are made from.
    /// </summary>
    public class DefaultPhoneTests
    {
        public DefaultPhoneTests()
        {
            Fresh();
        }

        [Fact]
        public void ThePhoneModelChoosesTheCommandCenter()
        {
            UsePhone("211");
            Assert.IsType<YeaLinkCommandCenter>(GlobalProperty.CommandCenter);
            Assert.True(GlobalProperty.ConnectionToPhone);

            UsePhone("301");
            // With no command center for 301, there is no connection to the phone either.
            Assert.Null(GlobalProperty.CommandCenter);
            Assert.False(GlobalProperty.ConnectionToPhone);

            UsePhone("201");
            Assert.IsType<LoggingCommandCenter>(GlobalProperty.CommandCenter);
            Assert.True(GlobalProperty.ConnectionToPhone);

            // LockIP is set before switching to 212, so 212 ends up with no phone connection.
            Context.CurrentSettings.CurrentCompany.LockIP = true;
            UsePhone("212");
            Assert.False(GlobalProperty.ConnectionToPhone);

            var carol = Context.DataContext.Employees.Single(e => e.Name == "Carol Christensen");
            GlobalProperty.SelectedContact = carol;
            // Once selected, Carol's contact reports a Snom phone.
            Assert.True(carol.isSnomPhone);
        }

        [Fact]
        public void TheConnectionMethodComesFromThePbx()
        {
            // The connection method is read for the current default phone, Detect for 201 and
            // RoundRobin for 212 after switching.
            GlobalProperty.UpdateConnectionMethod();
            Assert.Equal(ConnectionMethod.Detect, Phone("201").ConnectionMethod);

            UsePhone("212");
            GlobalProperty.UpdateConnectionMethod();
            Assert.Equal(ConnectionMethod.RoundRobin, Phone("212").ConnectionMethod);
        }

        [Fact]
        public void WithTheOldStatusPriorityOnlyTheLocalSettingsChange()
        {
            Context.CurrentSettings.EmployeeSetting.ShowStatusOldPriorty = true;

            UsePhone("211");

            // The data service still holds 201 as employee 1's default extension, while Alice's
            // local settings file now names 211.
            Assert.Equal("201", Data.GetEmployees(1)[0].DefaultExtension);
            Assert.Contains("\"Extension\": 211", File.ReadAllText(Path.Combine(UserSettings.Folder, "settings_alice.json")));
        }
    }
}
