/*
 * Imports contacts from a CSV path, either as a contact group node or as a list of phonebook
 * contacts.
 */
using Models;
using System.Collections.Generic;

namespace ViewModels
{
    public interface IImportFromFileHandler : IHandler
    {
        ContactGroupNode ImportFromCSV(string path);
        List<PhonebookContact> ImportPhonebookContactsFromCSV(string path);
    }
}
