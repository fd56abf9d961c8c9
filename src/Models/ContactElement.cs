/*
 * Wraps a contact from the data service for the contact tree. It exposes the contact's fields for
 * search and its phones as ContactPhone items.
 */
using System.Collections.Generic;
using System.Linq;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;
using Models.Tree.Contacts;

namespace Models
{
    /// <summary>
    /// A contact of a contact group, outside the company.
    /// </summary>
    public class ContactElement : ObservableObject, IContactNode
    {
        public ContactElement(Contact dto)
        {
            DTO = dto;
            Phones = new ThreadSafeList<IPhoneItem>();
            // Phones are copied once here, so later changes to dto.Phones are not reflected.
            Phones.Reset(dto.Phones.Select(p => new ContactPhone(p)));
        }

        public Contact DTO { get; }
        public string Name => DTO.Name;
        public string Title => DTO.Title;
        public string Email => DTO.Email;
        public string MetaData => DTO.MetaData;
        public ThreadSafeList<IPhoneItem> Phones { get; }
        /// <summary>
        /// The search sees the same list through the interface as a plain IEnumerable.
        /// </summary>
        IEnumerable<IPhoneItem> IContactNode.Phones => Phones;
    }
}
