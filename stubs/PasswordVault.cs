/*
 * Stand-in for Windows.Security.Credentials, the Windows credential store, which Mono lacks. Keeps
 * the credentials of the user in one file in the local application data folder, so that they
 * outlive the process; each password is protected for the current user with ProtectedData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Windows.Security.Credentials
{
    public sealed class PasswordVault
    {
        private static readonly object fileLock = new object();
        private static readonly string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PasswordVault.dat");

        public void Add(PasswordCredential credential)
        {
            lock (fileLock)
            {
                var store = Read();
                var password = ProtectedData.Protect(Encoding.UTF8.GetBytes(credential.Password), null, DataProtectionScope.CurrentUser);
                store[Key(credential.Resource, credential.UserName)] = Convert.ToBase64String(password);
                Write(store);
            }
        }

        public PasswordCredential Retrieve(string resource, string userName)
        {
            lock (fileLock)
            {
                if (!Read().TryGetValue(Key(resource, userName), out var protectedPassword))
                    throw new Exception("Element not found.");
                var password = ProtectedData.Unprotect(Convert.FromBase64String(protectedPassword), null, DataProtectionScope.CurrentUser);
                return new PasswordCredential(resource, userName, Encoding.UTF8.GetString(password));
            }
        }

        public void Remove(PasswordCredential credential)
        {
            lock (fileLock)
            {
                var store = Read();
                if (store.Remove(Key(credential.Resource, credential.UserName)))
                    Write(store);
            }
        }

        // one line per credential: resource, user name and protected password, each in Base64
        private static Dictionary<string, string> Read()
        {
            var store = new Dictionary<string, string>();
            if (!File.Exists(file))
                return store;
            foreach (var line in File.ReadAllLines(file))
            {
                var split = line.LastIndexOf(' ');
                if (split > 0)
                    store[line.Substring(0, split)] = line.Substring(split + 1);
            }
            return store;
        }

        private static void Write(Dictionary<string, string> store)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, store.Select(entry => entry.Key + " " + entry.Value));
        }

        private static string Key(string resource, string userName) => Encode(resource) + " " + Encode(userName);

        private static string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    public sealed class PasswordCredential
    {
        public PasswordCredential(string resource, string userName, string password)
        {
            Resource = resource;
            UserName = userName;
            Password = password;
        }

        public string Resource { get; }

        public string UserName { get; }

        public string Password { get; set; }

        /// <summary>
        /// Unlike Windows, whose RetrievePassword reads the password from the vault into Password,
        /// this stub reads nothing and leaves Password as it is, so a credential made with the
        /// constructor keeps whatever password it was given.
        /// </summary>
        public void RetrievePassword()
        {
            // Retrieve hands the password over with the credential
        }
    }
}
