/*
 * Code-behind for a main window that draws its own chrome, so its title-bar and button handlers
 * stand in for system minimize, maximize, restore and drag. Maximized state is reported to
 * MainWindowViewModel through WindowStateChanged at startup and on each StateChanged event.
 * Dragging a maximized window by its title bar restores it, lets the view model place it under the
 * cursor and then moves it. When a popup hides, keyboard focus returns to the active screen's
 * content.
 */
using RenvarelLib.Logging;
using FenriRix;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace FenriRix.Windows {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        public MainWindow() {
            InitializeComponent();
            // Assigned after InitializeComponent so the WindowChromeStyle resource declared in the
            // XAML is already loaded.
            Style = (Style) Resources[ "WindowChromeStyle" ];
        }

        private void Window_SourceInitialized(object sender, EventArgs e) {
            // DataContext must already be a MainWindowViewModel, or the cast throws; this reports
            // the starting state before any StateChanged event.
            var vm = (MainWindowViewModel) DataContext;
            if( WindowState == WindowState.Maximized ) {
                vm.WindowStateChanged( true );
            } else {
                vm.WindowStateChanged( false );
            }
        }

        private void Window_StateChanged(object sender, EventArgs e) {
            var vm = (MainWindowViewModel) DataContext;
            if( WindowState == WindowState.Maximized ) {
                // Maximized may be set by code outside the chrome buttons, so MaximizeWindow's
                // style switch runs here as well.
                MaximizeWindow();
                vm.WindowStateChanged( true );
            } else {
                vm.WindowStateChanged( false );
            }
        }

        private void PART_MINIMIZE_Click(object sender, RoutedEventArgs e) {
            WindowState = WindowState.Minimized;
            // Clears focus so the chrome button does not keep keyboard focus after the click.
            Keyboard.ClearFocus();
        }

        private void PART_MAXIMIZE_RESTORE_Click(object sender, RoutedEventArgs e) {
            if( WindowState == WindowState.Maximized ) {
                WindowState = WindowState.Normal;
            } else {
                MaximizeWindow();
            }

            Keyboard.ClearFocus();
        }

        private void PART_TITLEBAR_MouseDown(object sender, MouseButtonEventArgs e) {
            // A double click toggles the state; the early return stops the next check from
            // maximizing again the window it just restored.
            if( e.ClickCount == 2 && WindowState == WindowState.Maximized ) {
                WindowState = WindowState.Normal;
                return;
            }

            if( e.ClickCount == 2 && WindowState == WindowState.Normal ) {
                MaximizeWindow();
            }
        }

        private void PART_TITLEBAR_MouseMove(object sender, MouseEventArgs e) {
            if( Mouse.LeftButton == MouseButtonState.Pressed ) {
                if( WindowState == WindowState.Maximized ) {
                    var vm = (MainWindowViewModel) DataContext;
                    WindowState = WindowState.Normal;
                    int mouseX = System.Windows.Forms.Cursor.Position.X;
                    // The cursor position is read in screen pixels through Windows Forms, shifted
                    // up by 10, and passed to the view model to place the restored window before
                    // dragging begins.
                    int mouseY = System.Windows.Forms.Cursor.Position.Y - 10;
                    vm.RestoreWindowOnDrag( mouseX, mouseY );
                    try {
                        DragMove();
                    }
                    catch( Exception ) {
                        // On rare occasions the DragMove method will be called while the left mouse button is not pressed.
                        // Ignore it and go on.
                    }
                } else {
                    DragMove();
                }
            }
        }

        void MaximizeWindow() {
            // Maximizing happens while the window has a standard border and the borderless style
            // returns afterwards; the buttons, the title bar, the state handler and startup all
            // maximize through this one method.
            WindowStyle = WindowStyle.SingleBorderWindow;
            WindowState = WindowState.Maximized;
            WindowStyle = WindowStyle.None;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            Topmost = true; // Required to bring the app in front of other windows when it starts
            
            // Starts maximized when the IsMaximized setting is true.
            if(Properties.Settings.Default.IsMaximized) {
                MaximizeWindow();
            }

            // Cleared again so the window is brought forward once rather than staying above other
            // windows.
            Topmost = false;
        }

        private void Popup_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if((bool)e.NewValue == false) {
                // Queued at Input priority rather than called directly, so focus moves after the
                // popup's visibility change has been processed.
                Dispatcher.BeginInvoke( DispatcherPriority.Input, new Action( FocusScreen ) );
            }
        }

        void FocusScreen() {
            try {
                var element = ActiveScreen.Content as IInputElement;
                if(element != null) {
                    // Focusable is set first because Focus does nothing on an element that cannot
                    // take focus.
                    element.Focusable = true;
                    element.Focus();
                    Keyboard.Focus(element);
                }
            }
            catch( Exception ex ) {
                // Logged and rethrown, so the exception still reaches the dispatcher.
                EventLog.LogError("Error occured in Popup_OnIsVisibleChanged. Exception: {0}", ex.ToString());
                throw;
            }
        }
    }
}
