/*
 * Holds shared state for a diagram page: its identity, its name, the BlocksGraphSource that holds
 * its blocks and links, and selection state for the editor. Selecting a block or a template block
 * updates BlockPropertiesBlock, the template shown for editing, and raises selection events.
 * Changes in the graph source's connection count are raised again as this page's
 * NumConnectionsChanged. The query methods walk GraphSource, so it must be assigned before any of
 * them is called.
 */
using RenvarelLib;
using RenvarelLib.Events;
using FenriRix.Base;
using FenriRix.CustomControls;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using FenriRix.UIHelperClasses;
using Telerik.Windows.Diagrams.Core;

namespace FenriRix.Models
{
    public abstract class PageBase : NotifyPropertyChanged
    {
        #region Private Members

        private int _ID;
        private int _Number;
        private string _Name;

        /// <summary>
        /// The selection fields are marked NonSerialized, unlike the identity, name and graph
        /// fields.
        /// </summary>
        [NonSerialized]
        private TemplateBlock _SelectedTemplateBlock;
        [NonSerialized]
        private BlockModel _SelectedBlock;
        [NonSerialized]
        private BlockModel _PreviouslySelectedBlock;
        [NonSerialized]
        private bool _ContextMenuOpened;
        [NonSerialized]
        private Parameter _SelectedParameter;
        [NonSerialized]
        private TemplateBlock _BlockPropertiesBlock;

        private BlocksGraphSource _GraphSource;
        private bool _Decompiled;
        private bool _BlocksAdded;
        #endregion
        #region Public Properties
        public string SerializedDiagram { get; set; }

        public int ID
        {
            get { return _ID; }
            set { SetProperty(ref _ID, value); }
        }


        public int Number
        {
            get { return _Number; }
            set { SetProperty(ref _Number, value); }
        }


        public string Name
        {
            get { return _Name; }
            set
            {
                // The comparison uses the value from before validation. If validation turns the
                // new name back into the current one, it still goes through SetProperty and
                // NameChanged is still raised.
                if (value != _Name)
                {
                    if (this.ValidatePageName != null)
                    {
                        value = this.ValidatePageName(value);
                    }

                    SetProperty(ref _Name, value);
                    this.FireEvent(this.NameChanged, value);
                }
            }
        }

        /// <summary>
        /// An optional hook that can rewrite a proposed name before it is stored. When it is null,
        /// the name is stored as given.
        /// </summary>
        public Func<string, string> ValidatePageName { get; set; }

        public TemplateBlock SelectedTemplateBlock
        {
            get { return _SelectedTemplateBlock; }
            set
            {
                SetProperty(ref _SelectedTemplateBlock, value);
                // Choosing a template block shows it in the properties panel and clears
                // SelectedBlock, which also closes the context menu and raises BlockUnselected.
                // Setting null changes neither of them.
                if (value != null)
                {
                    BlockPropertiesBlock = value;
                    SelectedBlock = null;
                }
            }
        }

        public BlockModel SelectedBlock
        {
            get { return _SelectedBlock; }
            set
            {
                // The old value is recorded before the assignment, even when the same block is set
                // again; in that case PreviouslySelectedBlock ends up equal to SelectedBlock.
                PreviouslySelectedBlock = _SelectedBlock;
                SetProperty(ref _SelectedBlock, value);
                if (value != null)
                {
                    // A selected block's template is shown in the properties panel. Setting null
                    // does not clear BlockPropertiesBlock, so the last template shown stays there.
                    BlockPropertiesBlock = SelectedBlock.TemplateBlock;
                    this.FireEvent(this.BlockSelected, value);
                }
                else
                {
                    ContextMenuOpened = false;
                    this.FireEvent(this.BlockUnselected);
                }
            }
        }

        public bool IsItemSelected { get; set; }

        /// <summary>
        /// Derived from SelectedBlock, with no backing field or setter of its own.
        /// </summary>
        public bool IsBlockSelected
        {
            get { return SelectedBlock != null; }
        }

        public event EventHandler<BlockModel> BlockSelected;

        public event EventHandler BlockUnselected;

        public BlockModel PreviouslySelectedBlock
        {
            get { return _PreviouslySelectedBlock; }
            set { SetProperty(ref _PreviouslySelectedBlock, value); }
        }

        public bool ContextMenuOpened
        {
            get { return _ContextMenuOpened; }
            set { SetProperty(ref _ContextMenuOpened, value); }
        }

        public TemplateBlock BlockPropertiesBlock
        {
            get { return _BlockPropertiesBlock; }
            set { SetProperty(ref _BlockPropertiesBlock, value); }
        }

        public Parameter SelectedParameter
        {
            get { return _SelectedParameter; }
            set { SetProperty(ref _SelectedParameter, value); }
        }

        public BlocksGraphSource GraphSource
        {
            get { return _GraphSource; }
            set
            {
                // The replaced source drops this page's handler, so it no longer holds the page.
                if (_GraphSource != null)
                {
                    _GraphSource.NumConnectionsChanged -= GraphSource_NumConnectionsChanged;
                }
                SetProperty(ref _GraphSource, value);
                // Removing before adding keeps exactly one handler on this page if the same source
                // is assigned twice. A null value throws after the field has already been stored.
                _GraphSource.NumConnectionsChanged -= GraphSource_NumConnectionsChanged;
                _GraphSource.NumConnectionsChanged += GraphSource_NumConnectionsChanged;
            }
        }

        public event EventHandler<int> NumConnectionsChanged;

        public bool Decompiled
        {
            get { return _Decompiled; }
            set { SetProperty(ref _Decompiled, value); }
        }

        public bool BlocksAdded
        {
            get { return _BlocksAdded; }
            set { SetProperty(ref _BlocksAdded, value); }
        }

        public event EventHandler<String> NameChanged;
        #endregion

        #region Public Methods

        public List<BlockModel> GetAllBlocks()
        {
            // Keeps only the BlockModel instances among the graph's items.
            return GraphSource.InternalItems.Where(i => i is BlockModel).Cast<BlockModel>().ToList();
        }

        #region Connections

        /// <summary>
        /// Collects every block reachable from block through links in either direction; block
        /// itself is included only if a cycle leads back to it. Links already taken are kept in
        /// searchedLinks and passed down, so each link is followed once per path. Each call copies
        /// that list, so sibling branches do not see each other's links and a block can appear more
        /// than once. For example, with links A-&gt;B and B-&gt;A, calling this on A gives [B, B].
        /// </summary>
        public IEnumerable<BlockModel> GetBlocksInChain(BlockModel block, IEnumerable<BlockLinkModel> searchedLinks = null)
        {
            List<BlockModel> connectedBlocks = new List<BlockModel>();

            List<BlockLinkModel> searchedLinksList = searchedLinks != null ? searchedLinks.ToList() : (new List<BlockLinkModel>());

            //Output block connections
            var links = GraphSource.InternalLinks.Where(l => !searchedLinksList.Contains(l) && l.Source == block).ToList();
            links.ForEach(c => connectedBlocks.Add(c.Target));
            searchedLinksList.AddRange(links);

            //Input block connections
            links = GraphSource.InternalLinks.Where(l => !searchedLinksList.Contains(l) && l.Target == block).ToList();
            links.ForEach(c => connectedBlocks.Add(c.Source));
            searchedLinksList.AddRange(links);

            List<BlockModel> chainBlocks = new List<BlockModel>();
            foreach (BlockModel connectedBlock in connectedBlocks)
            {
                // Each recursive call gets this call's list, so links found at this level are
                // skipped further down. The recursion ends when no unsearched link touches the
                // block.
                chainBlocks.AddRange(GetBlocksInChain(connectedBlock, searchedLinksList));
            }
            connectedBlocks.AddRange(chainBlocks);

            return connectedBlocks;
        }

        public bool IsConnected(BlockModel block, int portId)
        {
            // && binds tighter than ||, so this matches either a link leaving block at portId or a
            // link entering block at portId.
            return GraphSource.InternalLinks.Where(l => l.Source == block && l.SourcePort.Id == portId || l.Target == block && l.TargetPort.Id == portId).Any();
        }

        /// <summary>
        /// Outgoing links from the port are checked first, then incoming ones, each in graph order.
        /// The first link whose far end is null returns false at once, even if a later link reaches
        /// an operation block.
        /// </summary>
        public bool IsConnectedToOperationBlock(BlockModel block, int portId)
        {
            IEnumerable<BlockLinkModel> links = GraphSource.InternalLinks.Where(l => l.Source == block && l.SourcePort.Id == portId);
            foreach (BlockLinkModel link in links.ToList())
            {
                if (link.Target == null)
                {
                    //This is an output block. Return connected to false
                    return false;
                }
                if (this.IsOperationBlock(link.Target))
                {
                    return true;
                }
            }

            links = GraphSource.InternalLinks.Where(l => l.Target == block && l.TargetPort.Id == portId);
            foreach (BlockLinkModel link in links.ToList())
            {
                if (link.Source == null)
                {
                    //This is an input block. Return connected to false
                    return false;
                }
                if (this.IsOperationBlock(link.Source))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion



        /// <summary>
        /// A block counts as an operation block when its template has at least one output port and
        /// at least one input port. A block with only one kind of port, or with none, does not
        /// count.
        /// </summary>
        public bool IsOperationBlock(BlockModel block)
        {
            if (block.TemplateBlock.Ports.Any(b => b.Type.IsOutputPort()))
            {
                if (block.TemplateBlock.Ports.Any(b => b.Type.IsInputPort()))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Passes the graph source's count on unchanged as this page's event.
        /// </summary>
        private void GraphSource_NumConnectionsChanged(object sender, int e)
        {
            FireEvent(NumConnectionsChanged, e);
        }
        #endregion
    }
}
