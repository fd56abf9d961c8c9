/*
 * Declares the context that holds the application's handlers, its data context, global properties
 * and current settings. LoadContext takes a company and a refresh flag, and the light handler can
 * be activated and deactivated apart from loading.
 */
using CommonDTO;
using Models;
using Models.Settings;
using System.Net.Http;
using ViewModels.Handlers;
using ViewModels.Messages;

namespace ViewModels
{
    public interface IContextCenter
    {
        Globals.IGlobalProperty GlobalProperty { get; set; }
        IDataContext DataContext { get; }
        IGoogleHandler GoogleHandler { get; }
        ICommunicatorHandler CommunicatorHandler { get; }
        IOutlookHandler OutlookHandler { get; }
        ILightHandler LightHandler { get; }
        ISettingsHandler SettingsHandler { get; }
        IWatchHandler WatchHandler { get; }
        IRunProgramHandler RunProgramHandler { get; }
        IProgramArgumentsHandler ProgramArgumentsHandler { get; }
        ICalendarHandler CalendarHandler { get; }

        CommunicatorSetting CurrentSettings { get; }

        #region Methods

        void LoadContext(Company company, bool isRefresh);

        bool SendMailLocal(string email, string subject, string body);

        void Dispose();
        void ActivateLightHandler();
        void DeactivateLightHandler();

        #endregion
    }
}
