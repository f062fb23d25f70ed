/*
 * Keeps the primary user and a list of secondary user ids. Each time PrimaryUser is set, IsProUser
 * is recomputed from the new value by StaticMethods.IsProUser.
 */
using System.Collections.Generic;
using FenriRix.Utilities;

namespace FenriRix.Models
{
    public class UserData
    {
        private List<string> _SecondaryUsers = new List<string>();

        private string _PrimaryUser;
        public string PrimaryUser
        {
            get
            {
                return _PrimaryUser;
            }
            set
            {
                _PrimaryUser = value;
                // The pro status follows every new primary user, but a direct set of IsProUser
                // keeps its value only until PrimaryUser changes again.
                SetUserStatus(value);
            }
        }

        private void SetUserStatus(string value)
        {
            IsProUser = StaticMethods.IsProUser(value);
        }

        private bool _IsProUser = false;
        public bool IsProUser
        {
            get
            {
                return _IsProUser;
            }
            set
            {
                _IsProUser = value;
            }
        }

        public List<string> SecondaryUsers
        {
            // Returns the live list itself, so callers can change it without going through
            // AddSecondaryUser or RemoveSecondaryUser.
            get
            {
                return _SecondaryUsers;
            }
        }

        public void AddSecondaryUser(string newuser)
        {
            // Duplicates and null are accepted as they are.
            _SecondaryUsers.Add(newuser);
        }

        public bool RemoveSecondaryUser(string userToRemove)
        {
            // Only the first matching entry is removed; the result is false when the user is not
            // in the list.
            return _SecondaryUsers.Remove(userToRemove);
        }

        public string[] SecondaryUserIDsToArray()
        {
            // Returns a separate array, so later changes to the list do not affect it.
            List<string> list = new List<string>();
            list.AddRange(_SecondaryUsers);
            return list.ToArray();
        }
    } 
}
