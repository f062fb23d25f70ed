/*
 * Runs a popup that either adds a secondary user or removes one. Initialize picks the mode by
 * checking whether Session.UserToRemove is set, then sets the button visibility strings, the
 * read-only flag and the header to match. AddUser rejects IDs that are already listed, checks the
 * credentials and pro status, then saves the user list. RemoveUser first tries the removal on a
 * copy of the user data, and asks for confirmation if no pro user would remain.
 * PermanentlyDeleteUser then edits the live list, may close the open project, and saves. Both
 * successful paths end in Close, which resets the popup state and tells listeners the list
 * changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenvarelLib.Events;
using RenvarelLib.Wpf.Commands;
using FenriRix.Base;
using FenriRix.Core;
using FenriRix.Models;
using FenriRix.Utilities;

namespace FenriRix.Popups
{
    [Export]
    public class AddRemoveUserViewModel : PopupViewModel
    {
        #region Events

        /// <summary>
        /// Event notifying that the User List has changed
        /// </summary>
        public event EventHandler UserListChanged;

        /// <summary>
        /// Raised only by UpdateSecondaryUserListCommand, which Close runs right after
        /// UserListChanged.
        /// </summary>
        public event EventHandler UpdateSecondaryUserList;

        #endregion Events

        #region Private Members

        /// <summary>
        /// Used only to show notification popups for bad credentials or missing permissions.
        /// </summary>
        [Import]
        private IDriveStateEngine DriveStateEngine { get; set; }

        /// <summary>
        /// Used only to close the open project when a removal leaves no pro user.
        /// </summary>
        [Import]
        private Screens.ProgrammingViewModel ProgrammingVM { get; set; }

        private string _UserID;
        private string _AddOrRemoveUserHeaderText;
        /// <summary>
        /// Holds WPF Visibility member names as strings, and the defaults describe add mode.
        /// Initialize overwrites all five of these fields each time it runs.
        /// </summary>
        private string _AddUserButtonVisibility = "Visible";
        private string _RemoveUserButtonVisibility = "Collapsed";
        private bool _UserIDReadOnly = true;

        #endregion Private Members

        #region Public Properties

        public string UserID
        {
            get
            {
                return _UserID;
            }
            set
            {
                SetProperty(ref _UserID, value);
            }
        }

        public string AddOrRemoveUserHeaderText
        {
            get
            {
                return _AddOrRemoveUserHeaderText;
            }
            set
            {
                SetProperty(ref _AddOrRemoveUserHeaderText, value);
            }
        }

        public string AddUserButtonVisibility
        {
            get
            {
                return _AddUserButtonVisibility;
            }
            set
            {
                SetProperty(ref _AddUserButtonVisibility, value);
            }
        }

        public string RemoveUserButtonVisibility
        {
            get
            {
                return _RemoveUserButtonVisibility;
            }
            set
            {
                SetProperty(ref _RemoveUserButtonVisibility, value);
            }
        }

        public bool UserIDReadOnly
        {
            get
            {
                return _UserIDReadOnly;
            }
            set
            {
                SetProperty(ref _UserIDReadOnly, value);
            }
        }

        #endregion Public Properties

        #region Command Properties

        public ICommand AddUserCommand
        {
            get; private set;
        }

        public ICommand RemoveUserCommand
        {
            get; private set;
        }

        public ICommand ClosePopupCommand
        {
            get; private set;
        }

        public ICommand UpdateSecondaryUserListCommand
        {
            get; private set;
        }
        #endregion Command Properties

        #region Constructor

        public AddRemoveUserViewModel()
        {
            // AddUser and RemoveUser receive the command parameter, which AddUser expects to be
            // the view's PasswordBox.
            this.AddUserCommand = new RelayCommand(AddUser);
            this.RemoveUserCommand = new RelayCommand(RemoveUser);
            // Close gets the same parameter, so a PasswordBox passed here is cleared as well.
            this.ClosePopupCommand = new RelayCommand(this.Close);
            // Only raises UpdateSecondaryUserList; it has no other effect.
            this.UpdateSecondaryUserListCommand = new AsyncRelayCommand((a) => { EventHelper.FireEvent(this, UpdateSecondaryUserList); });
        }

        #endregion Constructor

        #region Public Methods

        public override void Initialize()
        {
            base.Initialize();
            // If Session is null, the condition is false, so the popup opens in add mode.
            if (Session?.UserToRemove != null)
            {
                this.AddUserButtonVisibility = "Collapsed";
                this.RemoveUserButtonVisibility = "Visible";
                this.UserID = Session.UserToRemove;
                // In remove mode the ID is fixed to the user being removed, so the user cannot
                // edit it.
                this.UserIDReadOnly = true;
                this.AddOrRemoveUserHeaderText = CultureManager.GetLocalizedString("User_RemoveHeader");
            }
            else
            {
                this.AddUserButtonVisibility = "Visible";
                this.RemoveUserButtonVisibility = "Collapsed";
                this.UserID = "";
                this.UserIDReadOnly = false;
                AddOrRemoveUserHeaderText = CultureManager.GetLocalizedString("User_AddHeader");
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Needs a non-blank UserID and a PasswordBox as obj; if either is missing, the user gets
        /// the same invalid-credentials notice as for a wrong password.
        /// </summary>
        private void AddUser(object obj)
        {
            PasswordBox passwordBox = obj as PasswordBox;

            if (!string.IsNullOrWhiteSpace(UserID) && passwordBox != null)
            {
                // Both comparisons are exact string equality. For example, "Ann" and "ann" count
                // as different users, so the second one would be accepted as new.
                if (Session.UserInfo.SecondaryUsers.Any(user => user == UserID) == false && Session.UserInfo.PrimaryUser != UserID)
                {
                    // Check for valid password
                    if (StaticMethods.ValidateUserIdAndPassword(UserID, passwordBox.Password))
                    {
                        // Check for valid permissions.
                        if (StaticMethods.IsProUser(UserID))
                        {
                            // The user is added to the live list before it is saved. The second
                            // argument to SaveUsers is null on every call in this class.
                            Session.UserInfo.AddSecondaryUser(UserID);
                            FileManager.SaveUsers(Session.UserInfo, null);

                            // Clear the password box when saved.
                            Close(obj);
                        }
                        else
                        {
                            // Cant add a non-pro user
                            DriveStateEngine.Notify(NotificationPopupType.UserHasNoPermissionToPerformAction);
                        }
                    }
                    else
                    {
                        // The ID is new but the password check failed; the popup stays open so the
                        // user can retry.
                        DriveStateEngine.Notify(NotificationPopupType.UserIDOrPasswordInvalid);
                    }
                }
                else
                {
                    // User already exists, clear the field and close the popup
                    UserID = "";
                    // A duplicate ID only blanks the field and calls ClosePopup directly, instead
                    // of going through Close.
                    ClosePopup();
                }
            }
            else
            {
                // Covers a blank or whitespace ID, and any parameter that is not a PasswordBox.
                DriveStateEngine.Notify(NotificationPopupType.UserIDOrPasswordInvalid);
            }
        }

        /// <summary>
        /// Remove a user from the data
        /// </summary>
        /// <param name="obj"></param>
        private async void RemoveUser(object obj)
        {
            //don't remove the files until they close the popup
            if (Session.UserToRemove != null)
            {
                // Only removing a pro user can take away the last pro user, so removing a non-pro
                // user skips the check and deletes at once. When UserToRemove is null, nothing
                // happens.
                if (StaticMethods.IsProUser(Session.UserToRemove))
                {
                    UserData temp = new UserData();

                    // temp is a copy of Session.UserInfo, so this removal leaves the live user list
                    // unchanged until the removal goes ahead.
                    temp.PrimaryUser = Session.UserInfo.PrimaryUser;
                    temp.SecondaryUsers.AddRange(Session.UserInfo.SecondaryUsers);
                    temp.RemoveSecondaryUser(Session.UserToRemove);
                    // Example: the primary user is not pro, and the secondary users are A (pro)
                    // and B. Removing A leaves no pro user in the copy, so the warning is shown.
                    if (!StaticMethods.IsAnyUserPro(temp))
                    {
                        // Any answer other than Yes leaves the list, UserToRemove and the open
                        // popup unchanged.
                        var response = await MainWindowViewModel.WaitForNotificationPopup(NotificationPopupType.RemovingPrimaryUserWarning);
                        if (response == MessageBoxResult.Yes)
                        {
                            PermanentlyDeleteUser(obj);
                        }
                    }
                    else
                    {
                        PermanentlyDeleteUser(obj);
                    }
                }
                else
                {
                    PermanentlyDeleteUser(obj);
                }
            }
        }

        /// <summary>
        /// Called only from RemoveUser, after any warning was accepted, with UserToRemove still
        /// set.
        /// </summary>
        private void PermanentlyDeleteUser(object obj)
        {
            // The user leaves the live list only here, after any warning was accepted.
            Session.UserInfo.RemoveSecondaryUser(Session.UserToRemove);
            //if the user we are removing is the current primary user
            if (Session.IsProjectOpen && !StaticMethods.IsAnyUserPro(Session.UserInfo)
                && StaticMethods.IsProUser(Session.ProjectInfo.Properties.UserID))
            {
                // The project is closed only when three things hold: a project is open, no pro
                // user remains, and IsProUser accepts the project's own UserID. The project is
                // closed before the user list is saved.
                ProgrammingVM.CloseProjectCommand.Execute(null);
            }
            // The list is saved after the removal and any project close, so the file matches the
            // live UserInfo.
            FileManager.SaveUsers(Session.UserInfo, null);

            //clear the password box when saved
            Close(obj);
        }

        /// <summary>
        /// Shared by both successful paths. The steps run in a fixed order: clear input, reset
        /// state, notify listeners, then close.
        /// </summary>
        private void Close(object obj)
        {
            if (obj is PasswordBox passwordBox)
                passwordBox.Clear();
            // Clearing this means the next Initialize opens in add mode unless a caller sets it
            // again.
            Session.UserToRemove = null;
            UserID = "";
            // UserListChanged fires before the secondary-list update, so listeners see the list
            // change first.
            EventHelper.FireEvent(this, UserListChanged);
            UpdateSecondaryUserListCommand.Execute(null);
            CloseCommand.Execute(null);
        }

        #endregion Private Methods
    }
}
