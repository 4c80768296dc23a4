/*
 * Stand-in for Windows.Security.Credentials, the Windows credential store, which Mono lacks. A
 * plain in-memory store shared by every vault of the process; nothing is written to disk.
 */
using System;
using System.Collections.Generic;

namespace Windows.Security.Credentials
{
    public sealed class PasswordVault
    {
        private static readonly Dictionary<string, PasswordCredential> store = new Dictionary<string, PasswordCredential>();

        public void Add(PasswordCredential credential)
        {
            lock (store)
                store[Key(credential.Resource, credential.UserName)] = credential;
        }

        public PasswordCredential Retrieve(string resource, string userName)
        {
            lock (store)
            {
                if (!store.TryGetValue(Key(resource, userName), out var credential))
                    throw new Exception("Element not found.");
                return new PasswordCredential(credential.Resource, credential.UserName, credential.Password);
            }
        }

        public void Remove(PasswordCredential credential)
        {
            lock (store)
                store.Remove(Key(credential.Resource, credential.UserName));
        }

        private static string Key(string resource, string userName) => resource + "\n" + userName;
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

        public void RetrievePassword()
        {
            // the in-memory store hands the password over with the credential
        }
    }
}
