/*
 * Wraps an Employee DTO as an observable contact node. Name, title, e-mail and metadata read
 * straight through to the DTO, while the phones and location names are copied into lists once, in
 * the constructor. Only DefaultExtension and CallStatus announce changes when set. RaiseCallStatus
 * and RaiseSelectedContact let a caller re-announce without setting a value.
 */
using System.Collections.Generic;
using System.Linq;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;

namespace Models
{
    public class EmployeeElement : ObservableObject, IContactNode
    {
        private IPhoneItem _defaultExtension;
        private EnumCallStatus _callStatus;

        /// <summary>
        /// Both sequences are enumerated here by ToList, so later changes to the sources are not
        /// seen, and a null for either throws.
        /// </summary>
        public EmployeeElement(Employee dto, IEnumerable<IPhoneItem> phones, IEnumerable<string> parentLocations)
        {
            DTO = dto;
            Phones = phones.ToList();
            ParentLocations = parentLocations.ToList();
        }

        public Employee DTO { get; }
        public int ID => DTO.ID;
        public string Name => DTO.Name;
        public string Title => DTO.Title;
        public string Email => DTO.Email;
        public string MetaData => DTO.MetaData;
        public IEnumerable<IPhoneItem> Phones { get; }
        /// <summary>
        /// The names of the locations the employee is placed in.
        /// </summary>
        public IEnumerable<string> ParentLocations { get; }

        /// <summary>
        /// The phone calls are made from.
        /// </summary>
        public IPhoneItem DefaultExtension
        {
            get => _defaultExtension;
            set { _defaultExtension = value; RaisePropertyChanged(() => DefaultExtension); }
        }

        /// <summary>
        /// This is computed on every read and sends no change notice. It gives the first phone
        /// marked mobile, or null when there is none.
        /// </summary>
        public IPhoneItem MobileForSMS => Phones.FirstOrDefault(p => p.IsMobile);

        public EnumCallStatus CallStatus
        {
            get => _callStatus;
            set { _callStatus = value; RaisePropertyChanged(() => CallStatus); }
        }

        /// <summary>
        /// This is false without a default extension. Otherwise it is true as soon as the extension
        /// has any talk item, whatever that item's state.
        /// </summary>
        public bool HasDefaultExtensionActiveCall => DefaultExtension != null && DefaultExtension.TalkItems.Any();

        /// <summary>
        /// Set while the employee is the selected contact, which is shown apart from the tree.
        /// </summary>
        public bool IsHidden { get; set; }
        public bool isSnomPhone { get; set; }

        public void RaiseCallStatus() => RaisePropertyChanged(() => CallStatus);

        /// <summary>
        /// An empty property name tells bindings that every property may have changed, so all of
        /// them are read again.
        /// </summary>
        public void RaiseSelectedContact() => RaisePropertyChanged(string.Empty);
    }
}
