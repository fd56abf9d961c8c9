/*
 * Keeps the login name, password and autologin flag in a JSON file under the user's application
 * data folder. The file is read once, in the constructor. Each property set writes the whole file
 * again at once, so no separate save call is needed.
 */
using System;
using System.IO;
using Models.Interfaces;
using Newtonsoft.Json;

namespace Models
{
    /// <summary>
    /// Kept in the user's settings file, written on every change.
    /// </summary>
    public class UserSettings : IUserSettings
    {
        private class Values
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public bool Autologin { get; set; }
        }

        /// <summary>
        /// The folder of this user's settings files.
        /// </summary>
        public static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Communicator");

        private static string FilePath => Path.Combine(Folder, "user.json");

        private readonly Values _values;

        public UserSettings()
        {
            // With no file yet, the defaults apply: null name and password, and autologin off.
            _values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Values>(File.ReadAllText(FilePath)) : new Values();
        }

        public string Username
        {
            get => _values.Username;
            set { _values.Username = value; Save(); }
        }

        public string Password
        {
            get => _values.Password;
            set { _values.Password = value; Save(); }
        }

        public bool Autologin
        {
            get => _values.Autologin;
            set { _values.Autologin = value; Save(); }
        }

        private void Save()
        {
            // Creates the folder the first time it is needed. It does nothing when the folder
            // exists, so every save can call it.
            Directory.CreateDirectory(Folder);
            // All values are written together, so one setter also stores the current values of the
            // other two.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(_values, Formatting.Indented));
        }
    }
}
