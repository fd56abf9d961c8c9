using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using Models;
using Stubs;
using ViewModel.Messenger;
using ViewModels;
using ViewModels.Globals;
using ViewModels.Messages;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Communicator.Tests
{
    /// <summary>
    /// The program as it runs after Alice's login: started once through ViewModelLocator against
    /// the stand-ins, and put back to that state by Fresh.
    /// </summary>
    public static class Session
    {
        public const string Password = "Alice#2026";
        public static readonly List<int> Progress = new List<int>();
        public static readonly List<ShowDialogMessage> Dialogs = new List<ShowDialogMessage>();
        private static readonly Lazy<ViewModelLocator> Started = new Lazy<ViewModelLocator>(Start);

        public static ViewModelLocator Locator => Started.Value;
        public static GlobalProperty GlobalProperty => Locator.GlobalProperty;
        public static GlobalPhoneControl PhoneControl => Locator.GlobalPhoneControl;
        public static IContextCenter Context => GlobalProperty.CurrentContext;
        public static AsteriskStandIn Pbx => StandInServices.Asterisk;
        public static DataServiceStandIn Data => StandInServices.Data;
        public static EmployeeElement Alice => GlobalProperty.SelectedContact;

        private static ViewModelLocator Start()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "communicator-tests-" + Guid.NewGuid().ToString("N")));
            var locator = new ViewModelLocator();
            Messenger.Default.Register<ContextLoadingProgressMessage>(Progress, m => { lock (Progress) Progress.Add(m.Loaded); });
            Messenger.Default.Register<ShowDialogMessage>(Dialogs, m => { lock (Dialogs) Dialogs.Add(m); });

            var globalProperty = locator.GlobalProperty;
            globalProperty.Title = "Communicator";
            globalProperty.Username = "alice";
            globalProperty.Password = Password;
            var communicator = globalProperty.CurrentContext.CommunicatorHandler;
            Assert.True(communicator.CreateServices(null, null));
            Assert.NotNull(communicator.Login());
            Select(globalProperty, () => globalProperty.CurrentContext.LoadContext(globalProperty.DataContext.Companies.First(), false), true, true);
            return locator;
        }

        /// <summary>
        /// Seed data in the stand-ins, seed settings and functions, context loaded again with
        /// Alice's desk phone 201 as default.
        /// </summary>
        public static void Fresh()
        {
            var globalProperty = GlobalProperty;
            globalProperty.SearchTxt = "";
            Assert.True(WaitUntil(() => globalProperty.Mode == CommunicatorMode.Normal && globalProperty.CurrentContext.DataContext.SearchText == ""
                && !(globalProperty.SearchOnName || globalProperty.SearchOnTitle || globalProperty.SearchOnEmail || globalProperty.SearchOnNumber || globalProperty.SearchOnMetaData)));
            // A flag cleared in search mode schedules one more update of the normal view.
            Thread.Sleep(30);
            StandInServices.Reset();
            Context.SettingsHandler.DeleteAllSettings();
            Locator.FunctionsViewModel.LoadFunctions(Data.GetFunctions(1));
            Select(globalProperty, () => Context.LoadContext(globalProperty.DataContext.Companies.First(), true), true, true);
            PhoneControl.IsOnHold = false;
            lock (Dialogs) Dialogs.Clear();
        }

        /// <summary>
        /// Makes Alice's phone with the extension her default, as the settings window does.
        /// </summary>
        public static IPhoneItem UsePhone(string extension)
        {
            var phone = Phone(extension);
            var company = Context.CurrentSettings.CurrentCompany;
            bool softphone = GlobalProperty.HaveAccess(Functions.Softphone) && company.Softphone.IsActive == true;
            bool commandCenter = softphone || !string.IsNullOrEmpty(phone.PhoneModel);
            bool connected = commandCenter && (softphone || !(company.LockIP == true && string.IsNullOrWhiteSpace(company.IP)));
            Select(GlobalProperty, () => GlobalProperty.SetDefaultPhoneItem(phone), commandCenter, connected);
            return phone;
        }

        public static PhoneItem Phone(string extension)
        {
            return Context.DataContext.PhoneItems.OfType<PhoneItem>().First(p => p.Extension == extension);
        }

        /// <summary>
        /// Phone model detection runs in the background and sets the command center, then the
        /// connection flag: this waits until both show its result, starting the flag from the
        /// other value so that a result left by an earlier selection does not count.
        /// </summary>
        public static void Select(GlobalProperty globalProperty, Action select, bool commandCenter, bool connected)
        {
            var before = globalProperty.CommandCenter;
            globalProperty.ConnectionToPhone = !connected;
            select();
            Assert.True(WaitUntil(() => (commandCenter ? globalProperty.CommandCenter != null && globalProperty.CommandCenter != before : globalProperty.CommandCenter == null)
                && globalProperty.ConnectionToPhone == connected));
        }

        public static bool WaitUntil(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10));
        }

        public static string LastDialog()
        {
            lock (Dialogs) return Dialogs.Select(d => d.Header + ": " + d.Message).LastOrDefault();
        }

        public static List<string> DeskPhoneRequests(string extension)
        {
            return StandInServices.DeskPhones.Received.Where(r => r.Extension == extension).Select(r => Uri.UnescapeDataString(r.PathAndQuery)).ToList();
        }
    }
}
