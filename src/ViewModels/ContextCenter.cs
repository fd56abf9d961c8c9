/*
 * Builds the objects of a session and loads a company's data into them. The constructor creates
 * the settings handler, a data context that reads the current settings through a delegate, and the
 * communicator handler, whose template event is passed on to GlobalProperty. LoadContext has a
 * fixed order: start the settings, set the company, build the tree, load contacts and templates in
 * parallel, load translations, start the phone service, then select the logged in employee.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Communicator.Services.Contracts;
using Helpers;
using Models;
using Models.Interfaces;
using Models.Settings;
using ViewModels.Globals;
using ViewModels.Handlers;

namespace ViewModels
{
    /// <summary>
    /// Owns the data, settings and service connections of one session. The handlers of the Google,
    /// Outlook, busy light, watch list, calendar, run program and program argument features are
    /// not part of this code and stay unset.
    /// </summary>
    public class ContextCenter : IContextCenter
    {
        public ContextCenter(IUserSettings userSettings, IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
            SettingsHandler = new SettingsHandler(userSettings, this);
            // The lambda makes the data context read CurrentSettings each time it uses them. It
            // therefore sees the settings that SettingsHandler.Start loads later, not the ones
            // present while the constructor runs.
            DataContext = new DataContext(() => CurrentSettings);
            CommunicatorHandler = new CommunicatorHandler(this, DataContext);
            // Fires after each reload of the state templates, so the template collections bound to
            // GlobalProperty are refreshed. GetStateTemplates raises it from Task.Run, so this
            // handler runs on a pool thread.
            CommunicatorHandler.StateTemplateUpdated += (sender, e) => GlobalProperty.RaiseStateTemplateCollections();
        }

        public IGlobalProperty GlobalProperty { get; set; }
        public DataContext DataContext { get; }
        IDataContext IContextCenter.DataContext => DataContext;
        public CommunicatorHandler CommunicatorHandler { get; }
        ICommunicatorHandler IContextCenter.CommunicatorHandler => CommunicatorHandler;
        public ISettingsHandler SettingsHandler { get; }
        public IGoogleHandler GoogleHandler { get; }
        public IOutlookHandler OutlookHandler { get; }
        public ILightHandler LightHandler { get; }
        public IWatchHandler WatchHandler { get; }
        public IRunProgramHandler RunProgramHandler { get; }
        public IProgramArgumentsHandler ProgramArgumentsHandler { get; }
        public ICalendarHandler CalendarHandler { get; }

        /// <summary>
        /// Forwards to SettingsHandler, so each read reflects whatever settings it holds at that
        /// moment.
        /// </summary>
        public CommunicatorSetting CurrentSettings => SettingsHandler.CurrentSettings;

        /// <summary>
        /// Needs a logged in employee and connected services. Loads the settings and the company's
        /// data, selects the logged in employee with its default phone and reports 100 when done.
        /// </summary>
        public void LoadContext(Company company, bool isRefresh)
        {
            // Settings come first. The next line writes the company into CurrentSettings, and the
            // translations below read the employee's language from it.
            SettingsHandler.Start();
            CurrentSettings.CurrentCompany.CompanyID = company.Id;
            GlobalProperty.CurrentCompany = company;

            // The tree is built before the parallel loads. Message templates and run programs look
            // up the loaded employees and locations, and GetCustomContacts keeps the location and
            // queue groups set here.
            LoadTree(CommunicatorHandler.DataService, company.Id);
            // Blocks until all four loads have ended. Each runs on a pool thread and fills its own
            // list of the data context. If any of them throws, WaitAll throws an
            // AggregateException once all have finished.
            Task.WaitAll(CommunicatorHandler.GetCustomContacts(null), CommunicatorHandler.GetMessageTemplates(), CommunicatorHandler.GetStateTemplates(), CommunicatorHandler.GetRunPrograms());
            StaticTranslations.Instance.Load(CommunicatorHandler.GetTranslations(CurrentSettings.EmployeeSetting.Language));
            CommunicatorHandler.Start(company, isRefresh);

            // Null when the logged in employee is not among the company's employees.
            GlobalProperty.SelectedContact = DataContext.Employees.FirstOrDefault(e => e.ID == GlobalProperty.Employee.ID);
            GlobalProperty.CheckPhoneType();
            DataContext.LoginProgress = 100;
        }

        /// <summary>
        /// Locations holding their sub-locations and employees with their phones, and the queues
        /// with their agents.
        /// </summary>
        private void LoadTree(ICommunicatorDataService service, int companyID)
        {
            var locationDTOs = service.GetLocations(companyID);
            var locations = new Dictionary<int, CompanyLocationNode>();
            // Creates each location node once per ID. It first builds the parent chain by
            // recursion, so a node exists before it is added to its parent's members. For example,
            // with location 3 under 2 under 1, Location(3) creates 1, then 2, then 3. Later calls
            // for 1 or 2 return the same nodes from the dictionary.
            CompanyLocationNode Location(Communicator.Services.DTO.LocationDTO dto)
            {
                if (locations.TryGetValue(dto.ID, out var node)) return node;
                // First throws when ParentID names no location in the loaded list.
                var parent = dto.ParentID.HasValue ? Location(locationDTOs.First(l => l.ID == dto.ParentID)) : null;
                node = locations[dto.ID] = new CompanyLocationNode(DataContext, dto, parent);
                parent?.AllMembers.Add(node);
                return node;
            }
            // Calling this for every DTO also covers roots and locations already created through a
            // child, since the dictionary returns those nodes unchanged.
            locationDTOs.ForEach(dto => Location(dto));

            var employees = new List<EmployeeElement>();
            foreach (var dto in service.GetEmployees(companyID))
            {
                // Location IDs that were not loaded are dropped. An employee with no known
                // location is still kept in Employees but sits in no group.
                var employeeLocations = dto.LocationIDs.Where(locations.ContainsKey).Select(id => locations[id]).ToList();
                var employee = new EmployeeElement(dto, dto.Phones.Select(p => new PhoneItem(p)), employeeLocations.Select(l => l.Name));
                // Null when no phone has the default extension, and the employee then starts
                // offline.
                employee.DefaultExtension = employee.Phones.FirstOrDefault(p => p.Extension == dto.DefaultExtension);
                employee.CallStatus = employee.DefaultExtension?.CallStatus ?? EnumCallStatus.offline;
                employeeLocations.ForEach(l => l.AllMembers.Add(employee));
                employees.Add(employee);
            }

            var queues = service.GetQueues(companyID).Select(dto => new QueueElement(DataContext, dto)).ToList();
            var queueGroup = new QueueGroup(DataContext, int.MaxValue);
            queues.ForEach(q => queueGroup.AllMembers.Add(q));

            // Each list is swapped whole with Reset. Groups gets only the locations and the queue
            // group, which drops any contact groups; GetCustomContacts, which LoadContext runs
            // next, adds them back.
            DataContext.Employees.Reset(employees);
            DataContext.Locations.Reset(locations.Values);
            DataContext.QueueElements.Reset(queues);
            DataContext.Groups.Reset(locations.Values.Cast<IGroupNode>().Concat(new[] { queueGroup }));
        }

        /// <summary>
        /// Opens a mailto: link with the desktop's mail program; false when it cannot be started.
        /// </summary>
        public bool SendMailLocal(string email, string subject, string body)
        {
            // A null subject or body becomes an empty parameter. For example, subject "Hi" and
            // body null give mailto:a@b?subject=Hi&body=.
            string link = "mailto:" + email + "?subject=" + Uri.EscapeDataString(subject ?? "") + "&body=" + Uri.EscapeDataString(body ?? "");
            try
            {
                // On Unix the link is passed to xdg-open in quotes, without the shell. Elsewhere
                // the shell opens the mailto link with the registered mail program.
                var start = Environment.OSVersion.Platform == PlatformID.Unix
                    ? new ProcessStartInfo("xdg-open", "\"" + link + "\"") { UseShellExecute = false }
                    : new ProcessStartInfo(link) { UseShellExecute = true };
                Process.Start(start);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure to start the process is logged and reported as false rather than
                // thrown.
                Logger.LogError(ex, "SendMailLocal");
                return false;
            }
        }

        public void Dispose()
        {
            CommunicatorHandler.Dispose();
            SettingsHandler.Dispose();
        }

        public void ActivateLightHandler()
        {
            // The null check makes this call, and the one below, do nothing while no light handler
            // is set.
            LightHandler?.Start();
        }

        public void DeactivateLightHandler()
        {
            LightHandler?.Dispose();
        }
    }
}
