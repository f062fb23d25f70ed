/*
 * Keeps a count of validation errors on the drive IP and timeout text boxes and exposes whether
 * any remain as the bindable HasErrors flag. The constructor takes the view model from
 * DataContext, enables cross-thread access to its two lists, and then routes both text boxes'
 * validation errors to one shared counter.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FenriRix.Popups
{
    /// <summary>
    /// Interaction logic for CommunicationSetupPopup.xaml
    /// </summary>
    public partial class CommunicationSetupPopup : UserControl
    {
        #region Window Properties

        public static readonly DependencyProperty HasErrorsProperty = DependencyProperty.Register("HasErrors",
    typeof(bool), typeof(CommunicationSetupPopup), new PropertyMetadata(false));

        /// <summary>
        /// Number of validation errors currently active across both text boxes. Each Added event
        /// raises it by one and each removal lowers it by one.
        /// </summary>
        private int totalErrors;
        public bool HasErrors
        {
            get
            {
                return (bool)GetValue(HasErrorsProperty);
            }
            set
            {
                SetValue(HasErrorsProperty, value);
            }
        }


        #endregion

        public CommunicationSetupPopup()
        {
            // Must run before the casts below, which need DataContext to already hold a
            // CommunicationSetupViewModel.
            InitializeComponent();
            // The port list is changed by the view model's port scan thread, the adapter list by
            // Initialize, which connecting runs on a worker thread.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(((CommunicationSetupViewModel)DataContext).ComPorts, new object());
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(((CommunicationSetupViewModel)DataContext).NetworkAdapters, new object());
            Validation.AddErrorHandler(DriveIPTextBox, OnValidationError);
            Validation.AddErrorHandler(TimeoutTextBox, OnValidationError);
        }

        private void OnValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
                totalErrors++;
            else
                totalErrors--;
            // For example, two errors added and then one removed leaves a count of 1, so HasErrors
            // stays true until the last error clears.
            HasErrors = totalErrors > 0;
        }
    }
}
