/*
 * Keeps a BlockDiagram for each page of the programming view model, making diagrams as pages
 * appear and dropping them as pages go, and shows only the active page's diagram, which it hands
 * to the view model. A static instance and a static dictionary let static callers, such as the
 * serialization and subroutine helpers, reach the diagrams. Each access to the dictionary shown
 * here runs inside Dispatcher.Invoke, so background commands get diagrams built on the UI thread.
 * A new diagram loads its page's stored serialized diagram and takes the view model's current
 * tool, and later tool changes are pushed to every diagram. The menu handlers forward edit
 * commands to the active diagram, and a drag from the template list starts a copy drag-drop onto
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using FenriRix.CustomControls;
using FenriRix.Enums;
using FenriRix.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;

namespace FenriRix.Screens
{
    /// <summary>
    /// Interaction logic for ProgrammingScreen.xaml. The screen owns one BlockDiagram per page;
    /// only the active page's diagram is shown, and it is handed to the view model as
    /// ActiveBlockDiagram.
    /// </summary>
    public partial class ProgrammingScreen : UserControl
    {
        /// <summary>
        /// Set by the constructor to the last screen built; the static methods read it, so a screen
        /// must have been constructed before they are called.
        /// </summary>
        private static ProgrammingScreen _Instance;
        /// <summary>
        /// Static and keyed by page instance, so it is shared by every screen and outlives a single
        /// instance.
        /// </summary>
        private static readonly Dictionary<PageBase, BlockDiagram> _Diagrams = new Dictionary<PageBase, BlockDiagram>();

        private Point _DragStart;

        public ProgrammingScreen()
        {
            InitializeComponent();
            _Instance = this;

            // Pages, blocks and results are added from background commands too.
            BindingOperations.EnableCollectionSynchronization(ViewModel.Pages, new object());
            BindingOperations.EnableCollectionSynchronization(ViewModel.TemplateBlocks, new object());
            BindingOperations.EnableCollectionSynchronization(ViewModel.BlockTabs, new object());
            BindingOperations.EnableCollectionSynchronization(ViewModel.BlockSubTabs, new object());
            BindingOperations.EnableCollectionSynchronization(ViewModel.CompilationErrors, new object());

            // The view model is read from DataContext here, so it must already be set once
            // InitializeComponent has run.
            ViewModel.Pages.CollectionChanged += Pages_CollectionChanged;
            ViewModel.ActivePageChanged += ViewModel_ActivePageChanged;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// The cast throws if DataContext holds another type, and gives null if DataContext is
        /// unset.
        /// </summary>
        private ProgrammingViewModel ViewModel => (ProgrammingViewModel)DataContext;

        #region Diagrams

        /// <summary>
        /// The diagram showing the given page, made on first use.
        /// </summary>
        public static BlockDiagram GetDiagramForPage(PageBase page)
        {
            // With no active page, ViewModel_ActivePageChanged gets null here, hides every diagram
            // and sets ActiveBlockDiagram to null.
            if (page == null)
            {
                return null;
            }

            // Invoke runs at once on the UI thread and otherwise blocks the caller until the
            // diagram has been found or created.
            return _Instance.Dispatcher.Invoke(() =>
            {
                BlockDiagram diagram;
                if (!_Diagrams.TryGetValue(page, out diagram))
                {
                    diagram = _Instance.CreateDiagram(page);
                }

                return diagram;
            });
        }

        /// <summary>
        /// The serialized diagram of each page, by page id, in page order; a page id other than 0
        /// gives that page's only.
        /// </summary>
        public static Dictionary<int, string> GetSerializedDiagrams(int pageId = 0)
        {
            var serializedDiagrams = new Dictionary<int, string>();

            // Pages is copied with ToList before filtering because it can change from other
            // threads; pageId 0 selects every page, pageId 3 only pages with ID 3, and an unknown
            // id gives an empty dictionary.
            foreach (PageBase page in _Instance.ViewModel.Pages.ToList().Where(p => pageId == 0 || p.ID == pageId))
            {
                // A page that has no diagram yet gets one here, so Save always has a diagram to
                // serialize; a repeated page ID keeps the later page's text.
                serializedDiagrams[page.ID] = GetDiagramForPage(page).Save();
            }

            return serializedDiagrams;
        }

        /// <summary>
        /// Exports the given subroutine page with its diagram, or imports a subroutine file into a
        /// new subroutine page and shows its diagram.
        /// </summary>
        public static void ExecuteSaveOrLoadSubroutine(string subroutineFileName, string directory, SubroutinePage page, bool isExportCommand)
        {
            ProgrammingViewModel viewModel = _Instance.ViewModel;

            if (isExportCommand)
            {
                if (page == null)
                {
                    return;
                }

                // First throws if no page in Pages has this page's ID.
                viewModel.SaveOrLoadSubroutine(subroutineFileName, directory, page,
                    GetSerializedDiagrams(page.ID).First(), true);
            }
            else
            {
                // The previous active page is kept so that, after the import, a change of active
                // page shows that a new page was added.
                PageBase activePage = viewModel.ActivePage;
                // On import nothing is exported, so a default pair (key 0, null text) is passed.
                viewModel.SaveOrLoadSubroutine(subroutineFileName, directory, null, new KeyValuePair<int, string>(), false);

                // An imported subroutine becomes the active page with the file's diagram.
                if (viewModel.ActivePage != activePage && viewModel.ActivePage is SubroutinePage newPage &&
                    !string.IsNullOrEmpty(newPage.SerializedDiagram))
                {
                    GetDiagramForPage(newPage).Load(newPage.SerializedDiagram);
                }
            }
        }

        private BlockDiagram CreateDiagram(PageBase page)
        {
            // Visibility follows the current active page, while the snap setting is copied only
            // once, at creation.
            var diagram = new BlockDiagram
            {
                DataContext = page,
                IsSnapToItemsEnabled = ViewModel.IsSnapToItemsEnabled,
                Visibility = page == ViewModel.ActivePage ? Visibility.Visible : Visibility.Collapsed
            };
            // The path is resolved against the DataContext page, so the diagram's graph source
            // follows that page's GraphSource.
            diagram.SetBinding(RadDiagram.GraphSourceProperty, new Binding(nameof(PageBase.GraphSource)));
            // A selected item that is not a BlockModel clears the page's SelectedBlock to null.
            diagram.SelectionChanged += (s, e) => page.SelectedBlock = diagram.SelectedItem as BlockModel;
            diagram.LastBlockOfTypeDeleted += ViewModel.ProgrammingViewModel_LastBlockOfTypeDeleted;
            // An edited comment leaves the project unsaved, like a block's comment.
            diagram.CommentChanged += (s, e) => ViewModel.MainWindowViewModel.HasUnsavedChanges = true;

            // Stored under its page so that later lookups reuse this diagram and RemoveDiagram can
            // find it.
            _Diagrams[page] = diagram;
            DiagramHost.Children.Add(diagram);
            SetActiveTool(diagram);

            // A page read from a file brings its diagram along.
            if (!string.IsNullOrEmpty(page.SerializedDiagram))
            {
                diagram.Load(page.SerializedDiagram);
            }

            return diagram;
        }

        private void RemoveDiagram(PageBase page)
        {
            BlockDiagram diagram;
            if (_Diagrams.TryGetValue(page, out diagram))
            {
                // The view model's handler is detached so a removed diagram no longer reports
                // deleted blocks to it.
                diagram.LastBlockOfTypeDeleted -= ViewModel.ProgrammingViewModel_LastBlockOfTypeDeleted;
                DiagramHost.Children.Remove(diagram);
                _Diagrams.Remove(page);
            }
        }

        private void Pages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // The event arguments are ignored and the whole list is reconciled, so additions,
                // removals, moves and resets are all handled the same way.
                var pages = ViewModel.Pages.ToList();

                // ToList is needed because RemoveDiagram edits _Diagrams during the loop; e.g.
                // with pages A, B, D after C was removed and D added, C's diagram is removed here
                // and D's is created below.
                foreach (PageBase page in _Diagrams.Keys.Where(p => !pages.Contains(p)).ToList())
                {
                    RemoveDiagram(page);
                }

                foreach (PageBase page in pages.Where(p => !_Diagrams.ContainsKey(p)))
                {
                    CreateDiagram(page);
                }
            });
        }

        private void ViewModel_ActivePageChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                PageBase activePage = ViewModel.ActivePage;
                // Creates the diagram when the new active page has none yet.
                BlockDiagram activeDiagram = GetDiagramForPage(activePage);

                foreach (BlockDiagram diagram in _Diagrams.Values)
                {
                    diagram.Visibility = diagram == activeDiagram ? Visibility.Visible : Visibility.Collapsed;
                }

                ViewModel.ActiveBlockDiagram = activeDiagram;
            });
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProgrammingViewModel.ActiveTool))
            {
                // The values are copied first, then each diagram gets the new tool.
                Dispatcher.Invoke(() => _Diagrams.Values.ToList().ForEach(SetActiveTool));
            }
        }

        /// <summary>
        /// Pan and comment insertion of the view model are the diagram's pan and text tools.
        /// </summary>
        private void SetActiveTool(BlockDiagram diagram)
        {
            // Any tool other than Pan or Text maps to the pointer tool.
            switch (ViewModel.ActiveTool)
            {
                case ActiveTool.Pan:
                    diagram.ActiveTool = MouseTool.PanTool;
                    break;
                case ActiveTool.Text:
                    diagram.ActiveTool = MouseTool.TextTool;
                    break;
                default:
                    diagram.ActiveTool = MouseTool.PointerTool;
                    break;
            }
        }

        #endregion

        #region Menu and palette handlers

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            DiagramCommands.Undo.Execute(null, ViewModel.ActiveBlockDiagram);
        }

        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            DiagramCommands.Redo.Execute(null, ViewModel.ActiveBlockDiagram);
        }

        private void Cut_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ActiveBlockDiagram?.CustomCut();
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ActiveBlockDiagram?.CustomCopy();
        }

        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ActiveBlockDiagram?.CustomPaste();
        }

        private void PageSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu is updated before each opening and placed at the clicked button.
            ViewModel.UpdatePageSelectionMenu();
            ContextMenu menu = ViewModel.PageSelectionMenu;
            menu.PlacementTarget = (UIElement)sender;
            menu.IsOpen = true;
        }

        private void BlockTabTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ViewModel.SelectedTab = e.NewValue;
        }

        /// <summary>
        /// A choice picked by the user is applied like a typed value.
        /// </summary>
        private void Parameter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            // Selection changes caused by bindings or item loading happen without an open
            // drop-down or keyboard focus, so they do not run the command.
            if (comboBox.IsDropDownOpen || comboBox.IsKeyboardFocusWithin)
            {
                ViewModel.SetParameterValueCommand.Execute(comboBox.DataContext);
            }
        }

        private void TemplateBlockList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Measured against the root of the window (null), the same reference used in the move
            // handler.
            _DragStart = e.GetPosition(null);
        }

        /// <summary>
        /// Dragging a template block onto the active diagram adds a block there (BlockDiagram's
        /// drag-enter handler).
        /// </summary>
        private void TemplateBlockList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only once the movement reaches the system's minimum drag distance on
            // either axis; a smaller move counts as a click.
            Vector moved = e.GetPosition(null) - _DragStart;
            // The template is taken from the DataContext of the element under the pointer, so a
            // move over empty list space starts nothing.
            var templateBlock = (e.OriginalSource as FrameworkElement)?.DataContext as TemplateBlock;
            BlockDiagram diagram = ViewModel.ActiveBlockDiagram;

            if (e.LeftButton != MouseButtonState.Pressed || templateBlock == null || diagram == null ||
                (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                 Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance))
            {
                return;
            }

            // The drag visual shows only the template's display name, with a zero drag position.
            diagram.DragVisual = new ContentControl { Content = templateBlock.DisplayName };
            diagram.DragPosition = new Point(0, 0);
            // DoDragDrop returns only when the drop ends; Copy leaves the template in the list.
            DragDrop.DoDragDrop(TemplateBlockList, new DataObject(templateBlock), DragDropEffects.Copy);
        }

        #endregion
    }
}
