/*
 * Handler holding the configured programs and reacting to Asterisk call and end events.
 * RunAllPrograms and RunProgramAsync both take the other and own party's number and name, the
 * caller id and a dictionary of extra variables.
 */
using AsteriskService.Services.DTO.Events;
using Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ViewModels
{
    public interface IRunProgramHandler : IHandler
    {
        List<RunProgram> RunPrograms { get; }

        void CallEvent(CallEvent obj);
        void EndEvent(EndEvent obj);
        IPhoneItem GetPhoneFromContact(IContactNode contact, string extension);
        void RunAllPrograms(IEnumerable<RunProgram> runPrograms, string otherNumber, string otherName, string ownNumber, string ownName, string callerId, Dictionary<string, string> variables);
        /// <summary>
        /// Single-program counterpart of RunAllPrograms, awaitable where RunAllPrograms returns
        /// nothing.
        /// </summary>
        Task RunProgramAsync(RunProgram runProgram, string otherNumber, string otherName, string ownNumber, string ownName, string callerId, Dictionary<string, string> variables);
    }
}
