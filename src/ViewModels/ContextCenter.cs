using System;
using Models;
using Models.Interfaces;
using Models.Settings;
using ViewModels.Globals;

namespace ViewModels
{
    public class ContextCenter : IContextCenter
    {
        public ContextCenter(IUserSettings userSettings, IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
        }

        public IGlobalProperty GlobalProperty { get; set; }
        public IDataContext DataContext => throw new NotImplementedException();
        public IGoogleHandler GoogleHandler { get; }
        public ICommunicatorHandler CommunicatorHandler => throw new NotImplementedException();
        public IOutlookHandler OutlookHandler { get; }
        public ILightHandler LightHandler { get; }
        public ISettingsHandler SettingsHandler => throw new NotImplementedException();
        public IWatchHandler WatchHandler { get; }
        public IRunProgramHandler RunProgramHandler { get; }
        public IProgramArgumentsHandler ProgramArgumentsHandler { get; }
        public ICalendarHandler CalendarHandler { get; }
        public CommunicatorSetting CurrentSettings => throw new NotImplementedException();

        public void LoadContext(Company company, bool isRefresh) => throw new NotImplementedException();
        public bool SendMailLocal(string email, string subject, string body) => throw new NotImplementedException();
        public void Dispose() => throw new NotImplementedException();
        public void ActivateLightHandler() => throw new NotImplementedException();
        public void DeactivateLightHandler() => throw new NotImplementedException();
    }
}
