/*
 * Models a phone with its live state. Fixed details come from the PhoneDTO, while registration,
 * DND, pause, connection method and the current calls are set later, and each change raises
 * PropertyChanged for binding. CallStatus is derived from registration and the calls, so a change
 * to either also announces CallStatus. On every change the call list is swapped for a new copy
 * under a lock, so readers can enumerate it without locking.
 */
using System.Collections.Generic;
using System.Linq;
using AsteriskService.Services.DTO;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;
using Models.Tree.Interfaces;

namespace Models
{
    public class PhoneItem : ObservableObject, IPhoneItem
    {
        private readonly PhoneDTO _dto;
        private bool _isRegistered;
        private bool _dnd;
        private bool _pause;
        private ConnectionMethod _connectionMethod;
        // Replaced, never changed, so a reader can enumerate while calls come and go.
        private List<ITalkItem> _talkItems = new List<ITalkItem>();
        /// <summary>
        /// Serialises writers only; readers take the current list reference without it.
        /// </summary>
        private readonly object _talkItemsLock = new object();

        public PhoneItem(PhoneDTO dto)
        {
            _dto = dto;
            // Only registration comes from the DTO; Dnd, Pause and ConnectionMethod start at their
            // defaults.
            _isRegistered = dto.IsRegistered;
        }

        public string Name => _dto.Name;
        public string Extension => _dto.Extension;
        /// <summary>
        /// "201" gives 201; a non-numeric extension such as "201a" gives null.
        /// </summary>
        public int? ExtensionInt => int.TryParse(Extension, out int extension) ? extension : (int?)null;
        public string Mobile => _dto.Mobile;
        public string ExtensionMobile => IsMobile ? Mobile : Extension;
        public bool IsMobile => _dto.IsMobile;
        public string Email => _dto.Email;
        public string PhoneModel => _dto.PhoneModel;
        public IEnumerable<string> DDINumbers => _dto.DDINumbers;

        public bool IsRegistered
        {
            get => _isRegistered;
            // CallStatus is announced too because it depends on registration.
            set { _isRegistered = value; RaisePropertyChanged(() => IsRegistered); RaisePropertyChanged(() => CallStatus); }
        }

        public bool Dnd
        {
            get => _dnd;
            set { _dnd = value; RaisePropertyChanged(() => Dnd); }
        }

        public bool Pause
        {
            get => _pause;
            set { _pause = value; RaisePropertyChanged(() => Pause); }
        }

        public ConnectionMethod ConnectionMethod
        {
            get => _connectionMethod;
            set { _connectionMethod = value; RaisePropertyChanged(() => ConnectionMethod); }
        }

        /// <summary>
        /// Offline when not registered; otherwise speaking, ringing or available from its calls.
        /// </summary>
        public EnumCallStatus CallStatus
        {
            get
            {
                if (!IsRegistered) return EnumCallStatus.offline;
                // Copied to a local so that both checks see the same list, even if it is swapped
                // meanwhile.
                var talkItems = _talkItems;
                // Speaking outranks ringing: one call speaking and another ringing gives Speaking.
                if (talkItems.Any(t => t.CallStatus == EnumCallStatus.Speaking)) return EnumCallStatus.Speaking;
                if (talkItems.Any(t => t.CallStatus == EnumCallStatus.Ringing)) return EnumCallStatus.Ringing;
                return EnumCallStatus.available;
            }
        }

        public IEnumerable<ITalkItem> TalkItems => _talkItems;

        /// <summary>
        /// Adds the call, or replaces the one on the same channel.
        /// </summary>
        public void SetTalkItem(ITalkItem talkItem)
        {
            lock (_talkItemsLock)
            {
                // A call ringing on channel X and then speaking on X leaves one item, and the
                // newest item goes last.
                _talkItems = _talkItems.Where(t => t.Channel != talkItem.Channel).Concat(new[] { talkItem }).ToList();
            }
            // Raised outside the lock, so handlers run without holding it.
            RaiseTalkItems();
        }

        public void RemoveTalkItem(string channel)
        {
            lock (_talkItemsLock)
            {
                // An unknown channel leaves the list unchanged, but the events are still raised.
                _talkItems = _talkItems.Where(t => t.Channel != channel).ToList();
            }
            RaiseTalkItems();
        }

        private void RaiseTalkItems()
        {
            RaisePropertyChanged(() => TalkItems);
            RaisePropertyChanged(() => CallStatus);
        }
    }
}
