/*
 * Keeps the session settings in CurrentSettings, built in two layers. HandleSettingsAfterLogin
 * first reads the user's JSON file, or starts from defaults. It then lets the company and employee
 * JSON from the data service overwrite it, so server values win wherever they are present. Start
 * only loads once Service is set and an employee is logged in; otherwise it returns and the
 * earlier settings stay. SaveSettings writes the merged object back, so server values also end up
 * in the file.
 */
using System.IO;
using BackendService.WCF.DataService.Contracts;
using Communicator.Services.Contracts;
using Communicator.Services.Contracts.CallBack;
using Communicator.Services.DTO;
using Models;
using Models.Interfaces;
using Models.Settings;
using Newtonsoft.Json;

namespace ViewModels.Handlers
{
    /// <summary>
    /// The settings of the session: the user's settings file, with what the data service holds
    /// for the employee applied over it.
    /// </summary>
    public class SettingsHandler : ISettingsHandler
    {
        private readonly IUserSettings _userSettings;
        private readonly IContextCenter _context;

        public SettingsHandler(IUserSettings userSettings, IContextCenter context)
        {
            _userSettings = userSettings;
            _context = context;
        }

        public CommunicatorSetting CurrentSettings { get; set; } = new CommunicatorSetting();
        public IWCFClient<ICommunicatorDataService, CommunicatorCallback> Service { get; set; }

        /// <summary>
        /// One file for each user of this computer.
        /// </summary>
        private string FilePath => Path.Combine(UserSettings.Folder, "settings_" + _userSettings.Username + ".json");

        public void Start()
        {
            HandleSettingsAfterLogin();
        }

        public void ListLoadedSettingsFromDB(SettingGroup group)
        {
            // PopulateObject only sets the members found in the JSON. Members it leaves out keep
            // the values read from the file.
            if (group.CompanySettings != null) JsonConvert.PopulateObject(group.CompanySettings, CurrentSettings.CurrentCompany);
            if (group.EmployeeSettings != null) JsonConvert.PopulateObject(group.EmployeeSettings, CurrentSettings.EmployeeSetting);
        }

        /// <summary>
        /// False when no employee is logged in or the data service is not connected.
        /// </summary>
        public bool HandleSettingsAfterLogin()
        {
            var employee = _context.GlobalProperty.Employee;
            if (employee == null || Service?.Service == null) return false;
            // A new object replaces CurrentSettings here, so any reference taken before this call
            // still points to the old settings.
            CurrentSettings = File.Exists(FilePath) ? JsonConvert.DeserializeObject<CommunicatorSetting>(File.ReadAllText(FilePath)) : new CommunicatorSetting();
            // The order matters: the file is read first and the database values are applied after
            // it, so the database values take precedence.
            ListLoadedSettingsFromDB(Service.Service.GetSettings(employee.ID));
            return true;
        }

        public void SaveSettings()
        {
            Directory.CreateDirectory(UserSettings.Folder);
            // The file name uses Username at the time of the call. If the user changes between
            // loading and saving, the settings go to another user's file.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(CurrentSettings, Formatting.Indented));
        }

        public void DeleteAllSettings()
        {
            if (File.Exists(FilePath)) File.Delete(FilePath);
            // Only the current user's file is deleted; the in-memory settings fall back to
            // defaults.
            CurrentSettings = new CommunicatorSetting();
        }

        public void Dispose()
        {
            // Only the service reference is dropped; CurrentSettings stays readable.
            Service = null;
        }
    }
}
