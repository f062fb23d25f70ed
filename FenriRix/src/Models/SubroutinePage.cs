/*
 * A page that defines a subroutine. CreateTemplateBlock builds the block with one output port that
 * stands for the subroutine, and CreateOutputBlock builds the single-use output block placed
 * inside it; both blocks keep a reference to this page. Once the subroutine block exists, its
 * first port becomes the source of OutputType. Renaming the page rewrites that block's display
 * name, graphic text and description.
 */
using FenriRix.CustomControls;
using FenriRix.Base;
using FenriRix.Base.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using RenvarelLib.Threading;
using FenriRix.UIHelperClasses;
using FenriRix.Utilities;
using RenvarelLib.Events;


namespace FenriRix.Models
{
    public class SubroutinePage : PageBase
    {
        #region Private Members

        private SubroutineTemplateBlock _SubroutineBlock;
        private SubroutineTemplateBlock _OutputBlock;
        private int _SubroutineId;
        private PortType _OutputType;
        #endregion
        #region Public Properties

        public SubroutineTemplateBlock SubroutineBlock
        {
            get { return _SubroutineBlock; }
            set { SetProperty(ref _SubroutineBlock, value); }
        }

        public event EventHandler<IPort> OutputTypeChanged;

        public SubroutineTemplateBlock OutputBlock
        {
            get { return _OutputBlock; }
            set { SetProperty(ref _OutputBlock, value); }
        }

        public int SubroutineId
        {
            get { return _SubroutineId; }
            set { SetProperty(ref _SubroutineId, value); }
        }

        /// <summary>
        /// Before a subroutine block exists, the type lives in _OutputType; afterwards it is read
        /// from the block's first port. Setting always updates _OutputType. The change notification
        /// and OutputTypeChanged fire only when a block exists and its port type actually changes.
        /// </summary>
        public PortType OutputType
        {
            get
            {
                if (_SubroutineBlock == null)
                {
                    return _OutputType;
                }
                else
                {
                    return _SubroutineBlock.Ports.First().Type;
                }
            }
            set
            {
                _OutputType = value;
                if (_SubroutineBlock != null)
                {
                    var sBlockPort = _SubroutineBlock.Ports.First();
                    if (sBlockPort.Type != value)
                    {
                        sBlockPort.Type = value;
                        // The port is changed in place and then placed in a new one-element list,
                        // so the block's Ports property is assigned again instead of only the port
                        // being changed.
                        _SubroutineBlock.Ports = new List<IPort>() { sBlockPort };
                        FirePropertyChanged("OutputType");
                        this.FireEvent(OutputTypeChanged, sBlockPort);
                    }
                }
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Name is set before OnNameChanged is subscribed, because that handler writes to
        /// _SubroutineBlock, which is still null at this point. Any later rename expects
        /// CreateTemplateBlock to have run.
        /// </summary>
        public SubroutinePage(BlocksGraphSource graphSource, int number, int id,string name = null)
        {
            this.GraphSource = graphSource;
            Number = number;
            ID = id;
            Name = name;
            OutputType = PortType.None;
            NameChanged += OnNameChanged;
        }

        /// <summary>
        /// This constructor stores serialized diagram text and sets no graph source, so queries
        /// that use GraphSource must wait until one is assigned.
        /// </summary>
        public SubroutinePage(string serializedDiagramData, int number, int id, string name, int subroutineId, PortType subroutineType)
        {
            SerializedDiagram = serializedDiagramData;
            Number = number;
            ID = id;
            Name = name;
            SubroutineId = subroutineId;
            OutputType = subroutineType;
            NameChanged += OnNameChanged;
        }
        #endregion

        #region Private Methods
        private void OnNameChanged(object sender, string e)
        {
            _SubroutineBlock.DisplayName = e;
            _SubroutineBlock.GraphicTextLine1 = e;
            _SubroutineBlock.Description = string.Format("{0} {1}", e, CultureManager.GetLocalizedString("GeneralText_LowerCaseBlock"));
        }
        #endregion

        #region Public Methods
        public SubroutineTemplateBlock CreateTemplateBlock(SubroutinePortInfo subroutinePortInfo, IBlockTab subroutineTab)
        {
            // The external output port takes this page's current OutputType and becomes the
            // block's only port.
            var port = subroutinePortInfo.ExternalOutputPort;
            port.Type = OutputType;
            
            _SubroutineBlock = new SubroutineTemplateBlock(new List<IPort> {port}, this)
            {
                BlockId = subroutinePortInfo.Id,
                BlockTabId = subroutineTab.Id,
                DisplayName = Name,
                Description = string.Format("{0} {1}", Name, CultureManager.GetLocalizedString("GeneralText_LowerCaseBlock")),
                UseOnce = false,
                Parameters = new SynchronizedObservableCollection<Parameter>(),
                GraphicTextLine1 = Name,
                GraphicTextLine2 = "",
                HexColor = subroutineTab.HexColor,
                Image = null,
                IsCommentSynced = false,
                BlockPairGroupId = null
            };

            // The subroutine id and the block id both come from subroutinePortInfo.Id.
            SubroutineId = subroutinePortInfo.Id;
            return _SubroutineBlock;
        }

        public SubroutineTemplateBlock CreateOutputBlock(SubroutinePortInfo subroutinePortInfo, IBlockTab subroutineTab)
        {
            // The output block's id comes from the internal output port's id, and this method
            // leaves SubroutineId unchanged. UseOnce is true here, while the subroutine block sets
            // it to false.
            _OutputBlock = new SubroutineTemplateBlock(new List<IPort> { subroutinePortInfo.InternalOutputPort }, this)
            {
                BlockId = subroutinePortInfo.InternalOutputPort.Id,
                BlockTabId = -1,
                DisplayName = CultureManager.GetLocalizedString("Subroutine_OutputBlockTitle"),
                Description = CultureManager.GetLocalizedString("Subroutine_OutputBlockDescription"),
                UseOnce = true,
                Parameters = new SynchronizedObservableCollection<Parameter>(),
                GraphicTextLine1 = CultureManager.GetLocalizedString("Subroutine_OutputBlockTitle"),
                GraphicTextLine2 = "",
                HexColor = subroutineTab.HexColor,
                Image = null,
                IsCommentSynced = false,
                BlockPairGroupId = null
            };

            return _OutputBlock;
        }
        #endregion
    }
}
