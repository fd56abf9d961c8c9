using System.Collections.Generic;
using AsteriskService.Services.DTO;
using Models.Tree.Interfaces;

namespace Models
{
    /// <summary>
    /// A desk phone or mobile of a contact, with its live state from the PBX.
    /// </summary>
    public interface IPhoneItem
    {
        string Name { get; }
        string Extension { get; }
        int? ExtensionInt { get; }
        string Mobile { get; }
        /// <summary>
        /// The number to dial: the mobile number for a mobile, else the extension.
        /// </summary>
        string ExtensionMobile { get; }
        bool IsMobile { get; }
        string Email { get; }
        string PhoneModel { get; }
        IEnumerable<string> DDINumbers { get; }
        bool IsRegistered { get; }
        bool Dnd { get; }
        bool Pause { get; }
        EnumCallStatus CallStatus { get; }
        ConnectionMethod ConnectionMethod { get; }
        IEnumerable<ITalkItem> TalkItems { get; }
    }
}
