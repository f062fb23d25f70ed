/*
 * Holds the application-wide session state as one exported object whose properties raise change
 * notifications for bound views. Opening or closing a project goes through ProjectInfo, which also
 * drives IsProjectOpen and the window title. The chosen UI language is stored in the application
 * settings rather than in a field, and it can only be changed while no project is open. The
 * clipboard snapshot changes only through UpdateClipboardText and ClearSessionData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Windows;
using FenriRix.Base.Constants;
using FenriRix.Base.Data;
using FenriRix.Models;
using FenriRix.Properties;
using FenriRix.Utilities;


namespace FenriRix.Core
{
    [Export]
    public class Session : RenvarelLib.Events.NotifyPropertyChanged
    {
        #region Constants/ Statics

        const string APPLICATION_NAME_RESOURCE = "ApplicationName";

        #endregion

        #region Fields/ Properties

        bool _IsBusy;
        /// <summary>
        /// Starts as true, so busy indicators are shown unless a caller turns them off.
        /// </summary>
        bool _ShowBusy = true;
        Dictionary<string, CultureInfo> _Languages;
        List<string> _DatabaseNames;
        IDictionary<string, List<string>> _PlatformCollection;
        ProjectInfo _ProjectInfo;
        UserData _UserInfo;
        UsageData _UsageData;
        IUpdateMetadata _AutomaticUpdateInformation;
        string _UserToRemove;
        bool _IsProjectOpen;

        /// <summary>
        /// With a project named "Alpha" open this gives the localized application name followed by
        /// " - Alpha", otherwise just the name.
        /// </summary>
        public string WindowTitleText => CultureManager.GetLocalizedString(APPLICATION_NAME_RESOURCE) + (IsProjectOpen ? " - " + ProjectInfo?.Name : "");
        public bool IsBusy { get { return _IsBusy; } set { SetProperty(ref _IsBusy, value, "IsBusy"); } }
        public bool ShowBusy { get { return _ShowBusy; } set { SetProperty(ref _ShowBusy, value, "ShowBusy"); } }
        public Dictionary<string, CultureInfo> Languages
        {
            get { return _Languages; }
            set { SetProperty(ref _Languages, value, "Languages"); }
        }
        public CultureInfo SelectedLanguage 
        {
            get { return Settings.Default.Language;  }
            // Set requests are ignored while a project is open. Otherwise the culture is applied
            // if it differs from either the saved setting or the current culture, so saving an
            // unchanged value can still switch the running culture.
            set 
            { 
                if (!IsProjectOpen)
                {
                    if (Settings.Default.Language != value || System.Globalization.CultureInfo.CurrentCulture != value)
                    {
                        Settings.Default.Language = value;
                        Settings.Default.Save();

                        CultureManager.ChangeCulture(value);
                        FirePropertyChanged("SelectedLanguage");
                        FirePropertyChanged("WindowTitleText");

                        LanguageChanged?.Invoke(this, null);
                    }
                }
   
            }
        }
        public List<string> DatabaseNames { get { return _DatabaseNames; } set { SetProperty(ref _DatabaseNames, value, "DatabaseNames"); } }
        public IDictionary<string, List<string>> PlatformCollection { get { return _PlatformCollection; } set { SetProperty(ref _PlatformCollection, value, "PlatformCollection"); } }
        /// <summary>
        /// Assigning null marks the project closed, which also allows language changes again. Any
        /// assignment also refreshes the title.
        /// </summary>
        public ProjectInfo ProjectInfo { get { return _ProjectInfo; } set { SetProperty(ref _ProjectInfo, value, "ProjectInfo"); IsProjectOpen = value != null; FirePropertyChanged("WindowTitleText"); } }

        public UserData UserInfo { get { return _UserInfo; } set { SetProperty(ref _UserInfo, value, "UserInfo"); } }
        public UsageData UsageData { get { return _UsageData; } set { SetProperty(ref _UsageData, value, "UsageData"); } }
        public bool SupressStartupNotifications { get; set; }
        public IUpdateMetadata AutomaticUpdateInformation { get { return _AutomaticUpdateInformation; } set { SetProperty(ref _AutomaticUpdateInformation, value, "AutomaticUpdateInformation"); } }
        public string ClipboardData { get; private set; }
        public string UserToRemove { get { return _UserToRemove; } set { SetProperty(ref _UserToRemove, value, "UserToRemove"); } }
        /// <summary>
        /// Also raises a change for SimulationControlsEnabled, so controls bound to it are
        /// re-evaluated whenever the open state changes.
        /// </summary>
        public bool IsProjectOpen { get { return _IsProjectOpen; } set { SetProperty(ref _IsProjectOpen, value, "IsProjectOpen"); FirePropertyChanged("SimulationControlsEnabled"); } }


        #endregion

        #region Delegates and Events

        public event EventHandler LanguageChanged;

        #endregion

        #region Construction

        public Session()
        {
            Languages = FenriRix.Base.Constants.Languages.ApplicationLanguages;

            // An invariant culture in the settings counts as unset, so the current system culture
            // is saved in its place.
            if (Equals(SelectedLanguage, CultureInfo.InvariantCulture))
            {
                SelectedLanguage = CultureInfo.CurrentCulture;
            }

            // Assigning the saved value again goes through the setter, which applies it to the
            // running culture when that culture differs. IsProjectOpen is still false here, so the
            // setter does not skip it.
            SelectedLanguage = Settings.Default.Language;
            UserInfo = FileManager.LoadUsers();
        }

        #endregion

        public void UpdateClipboardText()
        {
            ClipboardData = System.Windows.Clipboard.GetText();
        }

        /// <summary>
        /// Clearing ProjectInfo sets IsProjectOpen to false and refreshes the window title.
        /// </summary>
        public void ClearSessionData()
        {
            ProjectInfo = null;

            ClipboardData = string.Empty;
        }
    }
}
