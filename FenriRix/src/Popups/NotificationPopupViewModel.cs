/*
 * Turns a NotificationPopupType, plus optional custom data, into the header, body, button labels,
 * button commands and visibility flags that a bound popup view reads, and reports the user's
 * choice back as a MessageBoxResult through NotificationClosed. BuildNotificationPopup first
 * clears the event's handler list, then switches on the type and calls one of four layout helpers,
 * which write the bound properties through the base class's SetProperty. Each visible button
 * carries one of five response commands built once in the constructor. Running one executes the
 * inherited CloseCommand and then raises the event, either with a fixed result or with one of two
 * results chosen by IsChecked. Almost every text is a CultureManager lookup by key, and a few
 * bodies are formatted with drive data from the imported DriveStateEngine or with
 * Session.ProjectInfo.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using System.Windows.Input;
using RenvarelLib.Wpf.Commands;
using System.Windows;

using FenriRix.Base;
using FenriRix.Utilities;
using FenriRix.Core;
using FenriRix.UIHelperClasses;

namespace FenriRix.Popups
{
    /// <summary>
    /// One instance serves every notice type. Each BuildNotificationPopup call overwrites texts,
    /// commands and visibility and drops old answer handlers.
    /// </summary>
    [Export]
    public class NotificationPopupViewModel : PopupViewModel
    {
        #region Private Variables
        /// <summary>
        /// Backing fields for the bound properties below. Until the first build reaches a layout
        /// helper they hold the language defaults: null for the strings and false for the flags.
        /// </summary>
        private string _HeaderText;
        private string _BodyText;

        /// <summary>
        /// _IsChecked is the only one of these flags that no layout helper writes. It changes only
        /// through the public IsChecked setter.
        /// </summary>
        private bool _Button2Visible;
        private bool _Button3Visible;
        private bool _Button4Visible;
        private bool _CheckBoxVisible;
        private bool _IsChecked;

        /// <summary>
        /// _Button4Text and _CheckBoxText are each written by a single layout helper,
        /// FourButtonPopup and the check-box TwoButtonPopup respectively. They keep their last
        /// value through every other notice type.
        /// </summary>
        private string _Button1Text;
        private string _Button2Text;
        private string _Button3Text;
        private string _Button4Text;
        private string _CheckBoxText;

        /// <summary>
        /// Within this class these slots only ever receive one of the five Respond* commands, so
        /// the same command object can sit behind different buttons from one notice to the next.
        /// For example, RespondYes is button 2 for ConnectionLostDuringRead, button 3 for
        /// ProjectSaveFailed and button 1 for DownloadInProgress.
        /// </summary>
        private ICommand _Button1Command;
        private ICommand _Button2Command;
        private ICommand _Button3Command;
        private ICommand _Button4Command;
        #endregion

        #region MEF Imports
        /// <summary>
        /// MEF sets this after the object is constructed. It stays null if the object is created
        /// with new rather than through the container.
        /// </summary>
        [Import]
        private IDriveStateEngine DriveStateEngine { get; set; }
        #endregion

        #region Public Properties
        /// <summary>
        /// The private setters mean header and body change only through a build, never from the
        /// view or another caller.
        /// </summary>
        public string HeaderText { get { return _HeaderText; } private set { SetProperty<string>(ref _HeaderText, value); } }
        public string BodyText { get { return _BodyText; } private set { SetProperty<string>(ref _BodyText, value); } }

        /// <summary>
        /// Unlike the texts, the visibility flags have public setters, so outside code or a binding
        /// can change them between builds. The next build that reaches a layout helper overwrites
        /// all four, but a Custom build with null Data leaves them as they are.
        /// </summary>
        public bool Button2Visible { get { return _Button2Visible; } set { SetProperty<bool>(ref _Button2Visible, value); } }
        public bool Button3Visible { get { return _Button3Visible; } set { SetProperty<bool>(ref _Button3Visible, value); } }
        public bool Button4Visible { get { return _Button4Visible; } set { SetProperty<bool>(ref _Button4Visible, value); } }
        public bool CheckBoxVisible { get { return _CheckBoxVisible; } set { SetProperty<bool>(ref _CheckBoxVisible, value); } }
        /// <summary>
        /// Bound to the check box. It is read by RespondCheckboxYN and is never cleared in this
        /// class.
        /// </summary>
        public bool IsChecked { get { return _IsChecked; } set { SetProperty<bool>(ref _IsChecked, value); } }

        /// <summary>
        /// Button1Text to Button3Text can only be set by a build. Button4Text and CheckBoxText
        /// below have public setters and can also be changed from outside.
        /// </summary>
        public string Button1Text { get { return _Button1Text; } private set { SetProperty<string>(ref _Button1Text, value); } }
        public string Button2Text { get { return _Button2Text; } private set { SetProperty<string>(ref _Button2Text, value); } }
        public string Button3Text { get { return _Button3Text; } private set { SetProperty<string>(ref _Button3Text, value); } }
        public string Button4Text { get { return _Button4Text; } set { SetProperty<string>(ref _Button4Text, value); } }
        public string CheckBoxText { get { return _CheckBoxText; } set { SetProperty<string>(ref _CheckBoxText, value); } }

        /// <summary>
        /// All four command slots are publicly settable. A command assigned from outside stays
        /// bound only until a layout helper next writes that slot, and Button4Command is written
        /// only by the four-button layout.
        /// </summary>
        public ICommand Button1Command { get { return _Button1Command; } set { SetProperty<ICommand>(ref _Button1Command, value); } }
        public ICommand Button2Command { get { return _Button2Command; } set { SetProperty<ICommand>(ref _Button2Command, value); } }
        public ICommand Button3Command { get { return _Button3Command; } set { SetProperty<ICommand>(ref _Button3Command, value); } }
        public ICommand Button4Command { get { return _Button4Command; } set { SetProperty<ICommand>(ref _Button4Command, value); } }

        /// <summary>
        /// These are assigned only in the constructor, and the private setters stop other classes
        /// from replacing them. A binding to one of them therefore reaches the same Respond or
        /// RespondCheckboxYN call for the life of the instance.
        /// </summary>
        public ICommand RespondYes { get; private set; }
        public ICommand RespondNo { get; private set; }
        public ICommand RespondCancel { get; private set; }
        public ICommand RespondOK { get; private set; }
        public ICommand RespondYN { get; private set; }
        #endregion

        #region Events
        /// <summary>
        /// Raised once per answer with the chosen result. The list is cleared at the start of each
        /// build.
        /// </summary>
        public event EventHandler<MessageBoxResult> NotificationClosed;
        #endregion
        
        #region Constructors
        /// <summary>
        /// The response commands are created once and reused by every build. Only the
        /// ButtonNCommand properties change.
        /// </summary>
        public NotificationPopupViewModel() : base()
        {
            // Each command ignores its parameter through the discard _ and wraps Respond with one
            // fixed result. Only an execute delegate is handed to RelayCommand.
            RespondYes = new RelayCommand((_) => { Respond(MessageBoxResult.Yes); });
            RespondNo = new RelayCommand((_) => { Respond(MessageBoxResult.No); });
            // RespondCancel is bound by EraseProgram, CmServerDeviceListNotAvailable,
            // DownloadInProgress, the three unsaved-changes notices and the four-button notice, on
            // button 1 in all of them except DownloadInProgress.
            RespondCancel = new RelayCommand((_) => { Respond(MessageBoxResult.Cancel); });
            // RespondOK is what every one-button call in the build switch binds to button 1,
            // including the Custom and default cases, and it is also button 4 of the four-button
            // notice.
            RespondOK = new RelayCommand((_) => { Respond(MessageBoxResult.OK); });
            // The only command whose result depends on IsChecked. It is bound only by the
            // check-box overload of TwoButtonPopup.
            RespondYN = new RelayCommand((_) => { RespondCheckboxYN(MessageBoxResult.Yes, MessageBoxResult.No); });
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Shared end point of the four fixed-result commands. Because it is public, code can also
        /// answer an open popup without a button: Respond(MessageBoxResult.Cancel) closes it
        /// through CloseCommand and hands Cancel to each currently subscribed handler.
        /// </summary>
        public void Respond(MessageBoxResult response)
        {
            // The popup closes first, and only then is the answer raised. Handlers therefore run
            // with the popup already closed.
            CloseCommand.Execute(null);

            // With no subscriber the answer is dropped, although the popup still closes.
            if (NotificationClosed != null)
                NotificationClosed(this, response);
        }

        /// <summary>
        /// Lets one button give two different answers depending on the check box. For EraseProgram,
        /// "Yes" with the box ticked reports Yes and with it clear reports No, while the "No"
        /// button reports Cancel. The listener must tell these three results apart.
        /// </summary>
        public void RespondCheckboxYN(MessageBoxResult responseIfChecked, MessageBoxResult responseIfUnchecked)
        {
            // Same order as Respond: the popup closes first, and only then is one of the two given
            // results raised.
            CloseCommand.Execute(null);
            
            // IsChecked is never reset when a popup is built. A tick left from an earlier
            // check-box notice is still there the next time one is shown, unless something else
            // clears it.
            if(IsChecked)
            {
                // Worked case for RespondYN: with the box ticked, the handler receives
                // responseIfChecked, which is MessageBoxResult.Yes. With the box clear, it
                // receives responseIfUnchecked, which is MessageBoxResult.No.
                if (NotificationClosed != null)
                    NotificationClosed(this, responseIfChecked);
            }
            else
            {
                if (NotificationClosed != null)
                    NotificationClosed(this, responseIfUnchecked);
            }
        }

        /// <summary>
        /// Rebuilds the shared popup for one notice type. Call it before subscribing to
        /// NotificationClosed, because it starts by removing every existing handler. A handler
        /// added earlier would be dropped and never get the answer.
        /// </summary>
        public void BuildNotificationPopup(NotificationPopupEventArgs args)
        {
            // args must not be null, because its property is read before anything else. The type
            // read here alone decides the layout, except for Custom, which also reads args.Data.
            NotificationPopupType popupType = args.NotificationPopupType;

            // Clear the event subscriptions from the view in preparation to update the method to use.
            if (NotificationClosed != null)
            {
                // Removes each delegate one by one so no handler from an earlier notice hears the
                // answer to this one. GetInvocationList returns a snapshot, so changing the event
                // inside the loop is fine.
                foreach (var oldEvent in NotificationClosed.GetInvocationList())
                {
                    // Each entry is cast back to EventHandler<MessageBoxResult>, the event's own
                    // delegate type, so -= finds and removes that exact entry. After the loop the
                    // event is null, and Respond raises nothing until a new handler is added.
                    NotificationClosed -= (EventHandler<MessageBoxResult>)oldEvent;
                }
            }
            
            // Setup the text and commands of the notification based on the specified type.
            switch (popupType)
            {
                // Custom is the only type whose header and button label come from the caller
                // instead of from localized keys.
                case NotificationPopupType.Custom:
                    {
                        // If Data is null, no helper runs. The title, texts, commands and
                        // visibility flags keep whatever the previous build set.
                        if (args.Data != null)
                        {
                            // Only HeaderText, BodyText and Button1Text are read from the data.
                            // Nothing in it can add more buttons or show the check box.
                            CustomNotificationPopupData custom = args.Data;

                            // The caller picks all texts, but the single button always reports OK.
                            OneButtonPopup(custom.HeaderText, custom.BodyText, custom.Button1Text, RespondOK);
                        }
                    }
                    break;
                // Failure notices such as this one use the one-button layout with a Close label.
                // The listener receives only OK from them.
                case NotificationPopupType.CompilationFailure:
                    // GetLocalizedString is called again for every key on each build. The returned
                    // strings are not cached in this class, so a later build repeats the lookups.
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_CompilationFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_CompilationFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                // Common two-button order: button 1 answers No and button 2 answers Yes, so here
                // the affirmative choice is the second button.
                case NotificationPopupType.ConnectionLostDuringRead:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_ConnectionLost"),
                                   CultureManager.GetLocalizedString("Notify_Body_ConnectionLost"),
                                   CultureManager.GetLocalizedString("GeneralText_No"),
                                   RespondNo,
                                   CultureManager.GetLocalizedString("GeneralText_Yes"),
                                   RespondYes);
                    break;
                case NotificationPopupType.CorruptFile:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_CorruptFile"),
                                   CultureManager.GetLocalizedString("Notify_Body_CorruptFile"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                // Same Close/OK shape as the other failure notices. Unlike
                // DriveOpenConnectionFailure below, this popup offers no second choice.
                case NotificationPopupType.DriveInitializationFailure:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_InitFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_InitFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.DriveOpenConnectionFailure:
                    // The close button answers No. The second button, with its own localized text,
                    // answers Yes.
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_ConnectionOpenFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_ConnectionOpenFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondNo,
                                   CultureManager.GetLocalizedString("Notify_Button1_ConnectionOpenFailed"),
                                   RespondYes);
                    break;
                // This case and the next share the header key and the No/Yes mapping, and only the
                // body key differs. In both, the second button reports Yes and the first reports
                // No, so the listener can tell the two apart only by the type it built.
                case NotificationPopupType.DifferentProgramDetectedOnDriveForReconnect:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DifferentProgramDetected"),
                                   CultureManager.GetLocalizedString("Notify_Body_DifferentProgramDetected"),
                                   CultureManager.GetLocalizedString("GeneralText_No"),
                                   RespondNo,
                                   CultureManager.GetLocalizedString("GeneralText_Yes"),
                                   RespondYes);
                    break;
                case NotificationPopupType.DifferentProgramDetectedForMonitoring:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DifferentProgramDetected"),
                                   CultureManager.GetLocalizedString("Notify_Body_DifferentProgramDetectedForMonitoring"),
                                   CultureManager.GetLocalizedString("GeneralText_No"),
                                   RespondNo,
                                   CultureManager.GetLocalizedString("GeneralText_Yes"),
                                   RespondYes);
                    break;
                case NotificationPopupType.DifferentRelatedParametersDetected:
                    // Cancel is on the first button. The three specific choices answer Yes, No and
                    // OK in order, so the listener tells them apart only by those three results.
                    FourButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DifferentRelatedParametersDetected"),
                                    CultureManager.GetLocalizedString("Notify_Body_DifferentRelatedParametersDetected"),
                                    CultureManager.GetLocalizedString("GeneralText_Cancel"),
                                    RespondCancel,
                                    CultureManager.GetLocalizedString("Notify_Button1_DifferentRelatedParametersDetected"),
                                    RespondYes,
                                    CultureManager.GetLocalizedString("Notify_Button2_DifferentRelatedParametersDetected"),
                                    RespondNo,
                                    CultureManager.GetLocalizedString("Notify_Button3_DifferentRelatedParametersDetected"),
                                    RespondOK);
                    break;

                // The same No-then-Yes pair as ConnectionLostDuringRead, with its own header and
                // body keys.
                case NotificationPopupType.DisableFailed:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DwezDisabled"),
                                   CultureManager.GetLocalizedString("Notify_Body_DwezDisabled"),
                                   CultureManager.GetLocalizedString("GeneralText_No"),
                                   RespondNo,
                                   CultureManager.GetLocalizedString("GeneralText_Yes"),
                                   RespondYes);
                    break;
                // Labelled with GeneralText_Ok instead of GeneralText_Close. The bound result is
                // OK either way, so only the label differs from the other one-button notices.
                case NotificationPopupType.DisableFailedAfterReadParameters:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DwezEnableFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_DwezEnableFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Ok"),
                                   RespondOK);
                    break;
                case NotificationPopupType.EraseProgram:
                    // The "No" button answers Cancel rather than No, because No is kept for "Yes
                    // with the box clear" in RespondCheckboxYN.
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_EraseProgram"),
                                   CultureManager.GetLocalizedString("Notify_Body_EraseProgram"),
                                   CultureManager.GetLocalizedString("GeneralText_No"),
                                   RespondCancel,
                                   CultureManager.GetLocalizedString("GeneralText_Yes"),
                                   RespondYN,
                                   CultureManager.GetLocalizedString("Notify_CheckBox_EraseParmaters"));
                    break;
                
                case NotificationPopupType.ProjectSaveFailed:
                    // Cancel, No and Yes map one-to-one to their results. The same order is used
                    // for every unsaved-changes notice below.
                    ThreeButtonPopup(CultureManager.GetLocalizedString("Notify_Header_UnsavedChanges"),
                                     CultureManager.GetLocalizedString("Notify_Body_UnsavedChanges"),
                                     CultureManager.GetLocalizedString("GeneralText_Cancel"),
                                     RespondCancel,
                                     CultureManager.GetLocalizedString("GeneralText_No"),
                                     RespondNo,
                                     CultureManager.GetLocalizedString("GeneralText_Yes"),
                                     RespondYes);
                    break;
                // Shares the unsaved-changes header with ProjectSaveFailed and changes only the
                // body key. The three results map to the buttons exactly as there.
                case NotificationPopupType.ProductConversionFailed:
                    ThreeButtonPopup(CultureManager.GetLocalizedString("Notify_Header_UnsavedChanges"),
                                     CultureManager.GetLocalizedString("Notify_Body_UnsavedChangesOnProductConversion"),
                                     CultureManager.GetLocalizedString("GeneralText_Cancel"),
                                     RespondCancel,
                                     CultureManager.GetLocalizedString("GeneralText_No"),
                                     RespondNo,
                                     CultureManager.GetLocalizedString("GeneralText_Yes"),
                                     RespondYes);
                    break;
                // Same Cancel, No, Yes layout as the two notices above, with its own header and
                // body keys.
                case NotificationPopupType.ExternalFileSaveBeforeClose:
                    ThreeButtonPopup(CultureManager.GetLocalizedString("ExternalFile_SaveBeforeClose_Header"),
                                     CultureManager.GetLocalizedString("ExternalFile_SaveBeforeClose_Body"),
                                     CultureManager.GetLocalizedString("GeneralText_Cancel"),
                                     RespondCancel,
                                     CultureManager.GetLocalizedString("GeneralText_No"),
                                     RespondNo,
                                     CultureManager.GetLocalizedString("GeneralText_Yes"),
                                     RespondYes);
                    break;
                case NotificationPopupType.CmServerDeviceListNotAvailable:
                    // Close answers Cancel and Retry answers Yes. The listener must not expect No
                    // here.
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_CmServerDeviceListNoUnavailable"),
                                   CultureManager.GetLocalizedString("Notify_Body_CmServerDeviceListNoUnavailable"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondCancel,
                                   CultureManager.GetLocalizedString("GeneralText_Retry"),
                                   RespondYes);
                    break;
                case NotificationPopupType.LastProUser:
                    // Button 2's text goes on the first button, which answers No. Button 1's text
                    // goes on the second button, which answers Yes.
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DeletingLastProUser"),
                                   CultureManager.GetLocalizedString("Notify_Body_DeletingLastProUser"),
                                   CultureManager.GetLocalizedString("Notify_Button2_DeletingLastProUser"),
                                   RespondNo,
                                   CultureManager.GetLocalizedString("Notify_Button1_DeletingLastProUser"),
                                   RespondYes);
                    break;
                case NotificationPopupType.UnsupportedDrive:
                    // Both lookups guard against a null engine or model. The message falls back to
                    // "Unknown" and platform 0 instead of throwing. The format string must accept
                    // two arguments.
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_UnsupportedDrive"),
                                   string.Format(CultureManager.GetLocalizedString("Notify_Body_UnsupportedDrive"), DriveStateEngine?.GetDriveModel()?.DatabaseName ?? "Unknown",
                                   DriveStateEngine?.GetDrivePlatform() ?? 0),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                // No formatting is applied here, so the body is shown as stored under its key.
                // This differs from the UnsupportedDrive and ConnectionPlatformMismatch cases on
                // either side.
                case NotificationPopupType.ConnectionDriveModelMismatch:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_ConnectionDriveModelMismatch"),
                                   CultureManager.GetLocalizedString("Notify_Body_ConnectionDriveModelMismatch"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.ConnectionPlatformMismatch:
                    // Unlike UnsupportedDrive, this case has no null guard. It expects
                    // DriveStateEngine to be imported and Session.ProjectInfo to be set, or it
                    // throws.
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_ConnectionPlatformMismatch"),
                                   string.Format(CultureManager.GetLocalizedString("Notify_Body_ConnectionPlatformMismatch"), DriveStateEngine.GetDrivePlatform(), Session.ProjectInfo.SelectedPlatform),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                #region Download Alert Messages
                // Failed writes use the "Download_Failed" title. EnterCommandWriteFailed and
                // DwezReenableFailed use "Download_Alert" instead.
                case NotificationPopupType.DwezDisableFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_DwezDisableFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.ConnectionParametersWriteFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_ConnectionParametersWriteFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.ProgramIdWriteFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_ProgramIdWriteFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.Md5ChecksumWriteFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_Md5WriteFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.EnterCommandWriteFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Alert"),
                                   CultureManager.GetLocalizedString("Notify_Body_EnterCommandWriteFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.DwezReenableFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Alert"),
                                   CultureManager.GetLocalizedString("Notify_Body_DwezReenableFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                // DownloadAborted and DownloadSuccessful use their own header keys rather than
                // either shared download title.
                case NotificationPopupType.DownloadAborted:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DownloadAborted"),
                                   CultureManager.GetLocalizedString("Notify_Body_DownloadAborted"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                // Success is reported with OK just like the failures around it. The result alone
                // does not tell success from failure, only the type passed to the build does.
                case NotificationPopupType.DownloadSuccessful:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DownloadSuccessful"),
                                   CultureManager.GetLocalizedString("Notify_Body_DownloadSuccessful"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                // Shown under the shared Download_Failed title, with a body key of its own.
                case NotificationPopupType.ConnectionClosedDuringDownload:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_DownloadWithoutConnect"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                // A read failure that still uses the Download_Failed title, the same as the write
                // failures above.
                case NotificationPopupType.RelatedParametersReadFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_RelatedParametersReadFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.UserIdWriteFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_UserIdWriteFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.ScanTimeWriteFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_ScanTimeWriteFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                #endregion

                // From here to the default case, each one-button notice differs from the others
                // only in its header and body keys. The label is Close and the answer is OK.
                case NotificationPopupType.MissingFiles:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_MissingFiles"),
                                   CultureManager.GetLocalizedString("Notify_Body_MissingFiles"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.InvalidPassword:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_InvalidPassword"),
                                   CultureManager.GetLocalizedString("Notify_Body_InvalidPassword"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.NotAuthorizedToOpenProFile:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_NotAuthorizedToOpenProFile"),
                                   CultureManager.GetLocalizedString("Notify_Body_NotAuthorizedToOpenProFile"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.NotAuthorizedToDecompile:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_NotAuthorizedToDecompile"),
                                   CultureManager.GetLocalizedString("Notify_Body_NotAuthorizedToDecompile"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                // Shows one Close button answering OK, with texts taken from the compile-check
                // keys, so this popup offers no second choice to the listener.
                case NotificationPopupType.OverwriteProgram:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_CompileCheckFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_CompileCheckFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.NoAvailableSubroutinePorts:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_NoAvailableSubroutinePorts"),
                                   CultureManager.GetLocalizedString("Notify_Body_NoAvailableSubroutinePorts"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.MonitorError:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_MonitorError"),
                                   CultureManager.GetLocalizedString("Notify_Body_MonitorError"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.DriveWriteFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DriveWriteFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_DriveWriteFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.SetParameterFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_SetParameterFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_SetParameterFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.SetSimulatedValueFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_SetSimulatedValueFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_SetSimulatedValueFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.SelectedLanguageAlert:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_SelectedLanguageAlert"),
                                   CultureManager.GetLocalizedString("Notify_Body_SelectedLanguageAlert"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.InvalidRegister:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_InvalidRegister"),
                                   CultureManager.GetLocalizedString("Notify_Body_InvalidRegister"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.RegisterValueOutofRange:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_RegisterValueOutOfRange"),
                                   CultureManager.GetLocalizedString("Notify_Body_RegisterValueOutOfRange"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.DriveRunningDuringWrite:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DriveRunningWhileWrite"),
                                   CultureManager.GetLocalizedString("Notify_Body_DriveRunningWhileWrite"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.UnderVoltage:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_UnderVoltage"),
                                   CultureManager.GetLocalizedString("Notify_Body_UnderVoltage"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                // Only informs the user. It answers OK and does not itself wait for or retry
                // anything.
                case NotificationPopupType.WriteInProgress:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_AnotherWriteInProgress"),
                                   CultureManager.GetLocalizedString("Notify_Body_AnotherWriteInProgress"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.ProjectUserNotRegistered:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_ProjectUserNotRegistered"),
                                   CultureManager.GetLocalizedString("Notify_Body_ProjectUserNotRegistered"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.SubroutinesWithinSubroutines:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_SubroutinesWithinSubroutines"),
                                  CultureManager.GetLocalizedString("Notify_Body_SubroutinesWithinSubroutines"),
                                  CultureManager.GetLocalizedString("GeneralText_Close"),
                                  RespondOK);
                    break;
                case NotificationPopupType.MaxConnectionsReached:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_MaxConnectionsReached"),
                                   CultureManager.GetLocalizedString("Notify_Body_MaxConnectionsReached"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                // The successful and failed erase notices share the Close/OK shape and differ only
                // in keys.
                case NotificationPopupType.EraseDriveProgramSuccessful:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_EraseDriveProgramSuccessful"),
                                   CultureManager.GetLocalizedString("Notify_Body_EraseDriveProgramSuccessful"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.EraseDriveProgramFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_EraseDriveProgramFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_EraseDriveProgramFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.SecondaryUserMustBePro:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_SecondaryUserMustBePro"),
                                   CultureManager.GetLocalizedString("Notify_Body_SecondaryUserMustBePro"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.PdfFailedToExport:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_PdfExportFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_PdfExportFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.ExcelFailedToExport:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_ExcelExportFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_ExcelExportFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.CreateDirectoryFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_CreateDirectoryFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_CreateDirectoryFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.InvalidPathDetected:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_InvalidPathDetected"),
                                   CultureManager.GetLocalizedString("Notify_Body_InvalidPathDetected"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                // Shares the invalid-path header with InvalidPathDetected, and only the body key
                // differs.
                case NotificationPopupType.InvalidSubroutinePathDetected:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_InvalidPathDetected"),
                                   CultureManager.GetLocalizedString("Notify_Body_InvalidSubroutinePathDetected"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.HelpFileNotFound:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_HelpFileNotFound"),
                                   CultureManager.GetLocalizedString("Notify_Body_HelpFileNotFound"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                // This case and SubroutineTypeChange below both use the No-then-Yes pair, with Yes
                // on the second button.
                case NotificationPopupType.OverwriteSubroutine:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_OverwriteSubroutine"),
                                   CultureManager.GetLocalizedString("Notify_Body_OverwriteSubroutine"),
                                   CultureManager.GetLocalizedString("GeneralText_No"),
                                   RespondNo,
                                   CultureManager.GetLocalizedString("GeneralText_Yes"),
                                   RespondYes);
                    break;
                case NotificationPopupType.SubroutineTypeChange:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_SubroutineTypeChange"),
                                   CultureManager.GetLocalizedString("Notify_Body_SubroutineTypeChange"),
                                   CultureManager.GetLocalizedString("GeneralText_No"),
                                   RespondNo,
                                   CultureManager.GetLocalizedString("GeneralText_Yes"),
                                   RespondYes);
                    break;
                case NotificationPopupType.DecompilationFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DecompileFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_DecompileFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.DecompileFailedNoConnectors:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DecompileFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_DecompileFailedNoConnectors"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.ConversionErrorsDetected:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_ConversionErrorsDetected"),
                                   CultureManager.GetLocalizedString("Notify_Body_ConversionErrorsDetected"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
                case NotificationPopupType.DownloadInProgress:
                    // The mapping here is the reverse of most two-button notices. The first
                    // button, "close", answers Yes, and the second, "cancel", answers Cancel. The
                    // listener treats Yes as confirming the close.
                    TwoButtonPopup(CultureManager.GetLocalizedString("Update_DownloadInProgress"),
                                   CultureManager.GetLocalizedString("Update_ConfirmClose"),
                                   CultureManager.GetLocalizedString("Update_ConfirmButtonClose"),
                                   RespondYes,
                                   CultureManager.GetLocalizedString("Update_ConfirmButtonCancel"),
                                   RespondCancel);
                    break;
                case NotificationPopupType.GenerationFailed:
                    // A legacy project gets the invalid-file message, which takes only the drive
                    // model. Any other project gets the missing-files message, which takes the
                    // model and the platform.
                    if(Session.ProjectInfo.LegacyProject)
                    {
                        // The legacy body is formatted with one argument, ProjectInfo.DriveModel.
                        // Session.ProjectInfo must be set, since LegacyProject was already read
                        // from it just above.
                        OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_InvalidLegacyFile"),
                                   string.Format(CultureManager.GetLocalizedString("Notify_Body_InvalidLegacyFile"), Session.ProjectInfo.DriveModel),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    }
                    else
                    {
                        // When SelectedPlatform is null, the localized GeneralText_None string is
                        // used in its place. DriveModel has no fallback, and string.Format turns a
                        // null argument into an empty string.
                        OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_MissingDriveModelFiles"),
                                   string.Format(CultureManager.GetLocalizedString("Notify_Body_MissingDriveModelFiles"), Session.ProjectInfo.DriveModel, Session.ProjectInfo.SelectedPlatform ?? CultureManager.GetLocalizedString("GeneralText_None")),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    }
                    break;
                case NotificationPopupType.SimulationModeNoProject:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_SimulationModeNoProject"),
                                  CultureManager.GetLocalizedString("Notify_Body_SimulationModeNoProject"),
                                  CultureManager.GetLocalizedString("GeneralText_Close"),
                                  RespondOK);
                    break;
                case NotificationPopupType.RenameFile:                    
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_RenameFile"),
                                  CultureManager.GetLocalizedString("Notify_Body_RenameFile"),
                                  CultureManager.GetLocalizedString("GeneralText_Close"),
                                  RespondOK);
                    break;
                case NotificationPopupType.RenameDirectory:                    
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_RenameDirectory"),
                                  CultureManager.GetLocalizedString("Notify_Body_RenameDirectory"),
                                  CultureManager.GetLocalizedString("GeneralText_Close"),
                                  RespondOK);
                    break;
                case NotificationPopupType.UpdateFileDeleted:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_UpdateFileDeleted"),
                                  CultureManager.GetLocalizedString("Notify_Body_UpdateFileDeleted"),
                                  CultureManager.GetLocalizedString("GeneralText_Close"),
                                  RespondOK);
                    break;
                case NotificationPopupType.UnauthorizedFileAccess:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_UnauthorizedFileAccess"),
                                  CultureManager.GetLocalizedString("Notify_Body_UnauthorizedFileAccess"),
                                  CultureManager.GetLocalizedString("GeneralText_Close"),
                                  RespondOK);
                    break;
                // Any type without its own case, including ones added to the enum later, gets a
                // generic one-button Close notice.
                default:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_default"), 
                                   CultureManager.GetLocalizedString("Notify_Body_default"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"),
                                   RespondOK);
                    break;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Button 1 has no visibility flag, so it is always shown. Each helper sets every flag, so
        /// nothing from the previous notice stays visible. Texts and commands of hidden buttons are
        /// left as they were, and only the flags hide them.
        /// </summary>
        private void OneButtonPopup(string header, string body, string button1Text, ICommand button1Command)
        {
            // Header and body are written unconditionally, so they always reflect the latest build
            // even when it repeats the previous layout.
            HeaderText = header;
            BodyText = body;

            // Button 1 is the only slot that every helper writes, so its label and command always
            // match the latest build that reaches a helper.
            Button1Text = button1Text;
            Button1Command = button1Command;

            // All three extra buttons and the check box are hidden. Button 1, or a direct call to
            // Respond, is then the only way to answer.
            Button2Visible = false;
            Button3Visible = false;
            Button4Visible = false;
            CheckBoxVisible = false;
        }
        /// <summary>
        /// Shows buttons 1 and 2 and hides the check box. CheckBoxText and IsChecked are not
        /// touched.
        /// </summary>
        private void TwoButtonPopup(string header, string body, string button1Text, ICommand button1Command, string button2Text, ICommand button2Command)
        {
            // Used by the No/Yes, Close/Yes, Close/Retry and DownloadInProgress prompts. Which
            // result sits on which button is decided entirely by the order of the caller's
            // arguments.
            HeaderText = header;
            BodyText = body;

            Button1Text = button1Text;
            Button1Command = button1Command;

            // Button 2's label and command are written before its flag is set, so when it turns
            // visible it already carries this build's values.
            Button2Text = button2Text;
            Button2Command = button2Command;

            Button2Visible = true;
            Button3Visible = false;
            Button4Visible = false;
            CheckBoxVisible = false;
        }

        /// <summary>
        /// Same as the two-button layout, plus a visible check box whose state the bound command
        /// reads.
        /// </summary>
        private void TwoButtonPopup(string header, string body, string button1Text, ICommand button1Command, string button2Text, ICommand button2Command, string checkBoxText)
        {
            // Only the EraseProgram case calls this overload, so it is the only path that makes
            // the check box visible.
            HeaderText = header;
            BodyText = body;

            Button1Text = button1Text;
            Button1Command = button1Command;

            Button2Text = button2Text;
            Button2Command = button2Command;

            Button2Visible = true;
            Button3Visible = false;
            Button4Visible = false;

            CheckBoxVisible = true;
            CheckBoxText = checkBoxText;
        }
        
        /// <summary>
        /// Shows buttons 1 to 3. Button 4 and the check box are hidden.
        /// </summary>
        private void ThreeButtonPopup(string header, string body, string button1Text, ICommand button1Command, string button2Text, ICommand button2Command, string button3Text, ICommand button3Command)
        {
            // Called only for the three unsaved-changes style notices, each with Cancel, No and
            // Yes on buttons 1 to 3.
            HeaderText = header;
            BodyText = body;
            
            Button1Text = button1Text;
            Button1Command = button1Command;

            Button2Text = button2Text;
            Button2Command = button2Command;

            Button3Text = button3Text;
            Button3Command = button3Command;

            Button2Visible = true;
            Button3Visible = true;
            Button4Visible = false;
            CheckBoxVisible = false;
        }

        /// <summary>
        /// Shows all four buttons. The check box is hidden.
        /// </summary>
        private void FourButtonPopup(string header, string body, string button1Text, ICommand button1Command, string button2Text, ICommand button2Command, string button3Text, ICommand button3Command, string button4Text, ICommand button4Command)
        {
            // Only DifferentRelatedParametersDetected uses this layout. It is the only notice that
            // binds all four fixed-result commands at once.
            HeaderText = header;
            BodyText = body;

            Button1Text = button1Text;
            Button1Command = button1Command;

            Button2Text = button2Text;
            Button2Command = button2Command;

            Button3Text = button3Text;
            Button3Command = button3Command;

            // Button 4's label and command are written only here. Every other layout leaves them
            // at this notice's last values and hides the button.
            Button4Text = button4Text;
            Button4Command = button4Command;

            // Setting all three extra flags to true is what shows button 4, and only this layout
            // does so.
            Button2Visible = true;
            Button3Visible = true;
            Button4Visible = true;
            CheckBoxVisible = false;
        }

        #endregion
    }
}
