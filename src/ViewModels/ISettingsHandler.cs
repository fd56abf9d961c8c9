using BackendService.WCF.DataService.Contracts;
using Communicator.Services.Contracts;
using Communicator.Services.Contracts.CallBack;
using Communicator.Services.DTO;
using Models.Settings;

namespace ViewModels
{
    /// <summary>
    /// For Handling settings
    /// </summary>
    public interface ISettingsHandler : IHandler
    {
        /// <summary>
        /// The settings in use; SaveSettings stores them.
        /// </summary>
        CommunicatorSetting CurrentSettings { get; set; }
        /// <summary>
        /// Client for the data service that settings are loaded from and saved to.
        /// </summary>
        IWCFClient<ICommunicatorDataService, CommunicatorCallback> Service { get; set; }
        void ListLoadedSettingsFromDB(SettingGroup group);
        /// <summary>
        /// Returns whether the settings could be applied after login.
        /// </summary>
        bool HandleSettingsAfterLogin();
        void SaveSettings();
        /// <summary>
        /// Removes all saved settings to the settings file, normally used when logging off of the system
        /// </summary>
        void DeleteAllSettings();
    }
}
