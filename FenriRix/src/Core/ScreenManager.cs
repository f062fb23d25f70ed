/*
 * Builds one instance of every screen and popup control the first time ScreenManager is touched,
 * then checks that each control with a DataContext uses a BaseViewModel. Because this runs in a
 * static constructor, a failed check surfaces as a TypeInitializationException, and the class
 * stays unusable for the rest of the process.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using FenriRix.Popups;
using FenriRix.Screens;

namespace FenriRix.Core
{
    public static class ScreenManager
    {
        public static IEnumerable<UserControl> Screens { get; private set; }

        static ScreenManager()
        {
            // The list holds exactly fourteen controls, each created once and shared for the life
            // of the process.
            Screens = new List<UserControl>
            {
                new ProgrammingScreen(),
                new NewProjectPopup(),
                new ProjectPropertiesPopup(),
                new CommunicationSetupPopup(),
                new SearchPopup(),
                new ErrorPopup(),
                new AddRemoveUserPopup(),
                new RenamePopup(),
                new ExportPopup(),
                new ExcelExportPopup(),
                new ImportExportSubroutinePopup(),
                new AboutDwezPopup(),
                new UploadPopup(),
                new AutomaticUpdatePopup()
            };

            // Check that every screen with a data context has one of type BaseViewModel
            if (Screens.Any(s => s.DataContext != null && !(s.DataContext is BaseViewModel)))
            {
                // Controls with a null DataContext pass the check; only a non-null context of
                // another type throws.
                throw new System.ApplicationException(
                    "Screen data context can only be of type IBaseViewModel");
            }
        }
    }
}
