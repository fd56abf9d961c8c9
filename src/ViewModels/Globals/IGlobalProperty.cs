using Models;
using CommonDTO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Chat.Services.DTO;
using Communicator.Commands;
using Communicator.Services.DTO;
using Helpers;

namespace ViewModels.Globals
{
    /// <summary>
    /// Shared state and helpers for the logged-in session, read by many view models.
    /// </summary>
    public interface IGlobalProperty
    {
        /// <summary>
        /// Indicates if communicator is refreshing
        /// </summary>
        bool isRefreshInProgress { get; set; }

        /// <summary>
        /// The contact chosen in the main contact view.
        /// </summary>
        EmployeeElement SelectedContact { get; set; }
        Company CurrentCompany { get; set; }
        /// <summary>
        /// Commands go through this to the active phone, and UpdateConnectionMethod can swap it.
        /// </summary>
        IPhoneCommandCenter CommandCenter { get; set; }
        Employee Employee { get; set; }
        IContextCenter CurrentContext { get; }
        /// <summary>
        /// Decides whether Elements shows the normal tree, search results or call records.
        /// </summary>
        CommunicatorMode Mode { get; set; }
        /// <summary>
        /// A <see cref="Dictionary{string,string}"/> of all variables to be added when running a program <see cref="RunProgram"/>
        /// </summary>
        Dictionary<string, string> SetVariables { get; set; }

        #region Search
        /// <summary>
        /// Each flag adds one field to the search that is run on SearchTxt.
        /// </summary>
        bool SearchOnMetaData { get; set; }
        bool SearchOnTitle { get; set; }
        bool SearchOnName { get; set; }
        bool SearchOnEmail { get; set; }
        bool SearchOnNumber { get; set; }
        string SearchTxt { get;  set; }
        bool SearchIsEnable { get; set; }
        IEnumerable<IGroupNode> Elements { get; }
        IEnumerable<IGroupNode> ConfrenceGroups { get; }
        /// <summary>
        /// Number of hits from the last search.
        /// </summary>
        int SearchCount { get; set; }
        bool IsBigSearch { get; }
        #endregion

        #region phoneControl
        /// <summary>
        /// The number used when the user asks for a redial.
        /// </summary>
        string RedialNumber { get; set; }
        #endregion

        #region LoginControl
        string Username { get; set; }
        /// <summary>
        /// Held as plain text so Autologin can log in again.
        /// </summary>
        string Password { get; set; }
        bool Autologin { get; set; }
        #endregion

        #region GotoWindow
        bool HasChanges { get; set; }
        #endregion

        #region IPhoneControl
        /// <summary>
        /// Set once loading has finished, so views can hold back work until then.
        /// </summary>
        bool IsLoadingComplated { get; set; }
        IPhoneItem SelectedPhoneItem { get; set; }
        string Title { get; set; }
        string WlCompany { get; set; }
        string WlProductName { get; set; }
        /// <summary>
        /// Whether a command center could reach the selected phone.
        /// </summary>
        bool ConnectionToPhone { get; set; }
        EmployeeElement SwitchboardSelectedContactElement { get; set; }

        #endregion

        #region ModifyDataViewModel
        ContactElement ContactToEdit { get; set; }
        #endregion

        #region SwitchboardSetupViewModel
        IEnumerable<MessageTemplate> MessageTemplates { get; }

        IEnumerable<MessageTemplate> LocationBasedMessageTemplates { get; }

        #endregion

        /// <summary>
        /// The functions the current employee has access to, which HaveAccess checks against.
        /// </summary>
        ObservableCollection<Functions> CurrentFunctions { get; set; }

        #region States

        #region StateSettingsViewModel
        IEnumerable<StateTemplate> PrivateStateTemplateCollection { get; }
        IEnumerable<StateTemplate> GlobalStateTemplateCollection { get; }
        #endregion


        #endregion
        /// <summary>
        /// Chooses the other way of controlling the phone.
        /// </summary>
        bool AlternativePhoneControl { get; }
        /// <summary>
        /// When this is true, transfers are done on the server instead of by the phone.
        /// </summary>
        bool HandleAllTransfersOnBackend { get; }
        ChatMember.StateEnum ChatStatus { get; set; }
        bool IsVirtualizing { get; set; }
        /// <summary>
        /// Rebuilds Elements after the data or the search changes.
        /// </summary>
        void UpdateElements();
        void UpdateConfrences();
        void SetDefaultPhoneItem(IPhoneItem item);
        void CheckPhoneType();
        void SetupSoftphone(string companyID, string extension);
        /// <summary>
        /// Also called on logout, which makes it the owner's job to release this object.
        /// </summary>
        void Dispose();
        void RaisePropertyChangedMessageTemplate();
        bool HaveAccess(Functions function);
        /// <summary>
        /// Fills in the tags of SMS and e-mail text that do not depend on a call.
        /// </summary>
        string ReplaceTagsForSMSandEmail(string sourceText);
        /// <summary>
        /// Fills in call tags using the given caller details and time.
        /// </summary>
        string ReplaceTags(string text, string callerNumber, string callerName, string callerId, System.DateTime datetime);
        string ReplaceTags(string text, System.DateTime datetime);

        /// <summary>
        /// A metode used to get the description from a enum. If there is no description, the Value toString metode will be retuned
        /// </summary>
        /// <typeparam name="T">The type of enum</typeparam>
        /// <param name="EnumValue">The enums value of the type T</param>
        /// <returns>string</returns>
        string GetDescription<T>(T EnumValue);

        /// <summary>
        /// Returns a list of all enumDescriptions for the given type T
        /// </summary>
        /// <typeparam name="T">Type of enum</typeparam>
        /// <returns></returns>
        List<string> GetAllDescriptions<T>();

        /// <summary>
        /// Returns a value of type <see cref="{T}"/> when a describtion matches one of the value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="describtion"></param>
        /// <returns></returns>
        T GetFirstValueFromDescription<T>(string describtion);
        /// <summary>
        /// Stores changes to the state templates; afterwards raise the template collections so
        /// bound views refresh.
        /// </summary>
        void SaveStateTemplates();
        void RaiseStateTemplateCollections();
        void RaiseIsVirtualizing();
        void UpdateConnectionMethod();
        /// <summary>
        /// Pass a phone and command center to use them without detecting the phone again.
        /// </summary>
        void UpdateConnectionMethod(IPhoneItem phone, IPhoneCommandCenter commandCenter);
        /// <summary>
        /// Runs a configured web request; the generic overload also turns the reply into TResult.
        /// </summary>
        Task<IHttpRequestResult> RunConfiguredWebRequestAsync(WebRequestInfo wri);
        Task<IHttpRequestResult<TResult>> RunConfiguredWebRequestAsync<TResult>(WebRequestInfo wri);
    }
}
