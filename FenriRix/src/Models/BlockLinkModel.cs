/*
 * Represents a diagram link between two BlockModel nodes and records which port of each block it
 * joins. The four-argument constructor finds the ports and connector names on each block's
 * TemplateBlock by port id. The names are kept as their own properties so that a link can be
 * rebuilt from names alone. LiveData holds the text shown for the link, rewritten when the source
 * port is boolean, and every setter raises PropertyChanged for binding.
 */
using FenriRix.Base;
using FenriRix.Utilities;
using System;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace FenriRix.Models
{
    public class BlockLinkModel : LinkViewModelBase<BlockModel>, IBlockLink
    {
        #region Private Members

        private string _LiveData;
        private IPort _SourcePort;
        private IPort _TargetPort;
        private string _SourcePortName;
        private string _TargetPortName;
        #endregion
        #region Public Properties

        /// <summary>
        /// Exposes the base class Source and Target through IBlockLink, so callers can use the link
        /// without knowing the BlockModel type.
        /// </summary>
        IBlock IBlockLink.SourceBlock
        {
            get { return Source; }
        }

        IBlock IBlockLink.TargetBlock
        {
            get { return Target; }
        }

        public string LiveData
        {
            get
            {
                return _LiveData;
            }
            set
            {
                // This reads SourcePort, so the link must already have a source port when LiveData
                // is set. For a boolean output, exactly "0.01%" becomes the localized true text
                // and exactly "0.00%" the localized false text. Any other value becomes the fixed
                // text "xxxxx". Other port types store the value unchanged.
                if (SourcePort.Type == PortType.OutputBool)
                {
                    switch (value)
                    {
                        case "0.01%":
                            _LiveData = CultureManager.GetLocalizedString("Boolean_True");
                            break;
                        case "0.00%":
                            _LiveData = CultureManager.GetLocalizedString("Boolean_False");
                            break;
                        default:
                            _LiveData = "xxxxx";
                            break;
                    }
                }
                else
                {
                    _LiveData = value;
                }

                OnPropertyChanged("LiveData");
            }
        }

        public IPort SourcePort
        {
            get { return _SourcePort; }
            set
            {
                _SourcePort = value;
                OnPropertyChanged("SourcePort");
            }
        }

        public IPort TargetPort
        {
            get { return _TargetPort; }
            set
            {
                _TargetPort = value;
                OnPropertyChanged("TargetPort");
            }
        }

        public PortType InitialPortType { get; set; }

        #endregion
        #region Constructor
        public BlockLinkModel()
            : base()
        {
        }


        /// <summary>
        /// First throws if either block has no connector for the given port id, so both connectors
        /// must exist. The ports are found with FirstOrDefault and assigned only as a pair. If
        /// either id has no matching port, SourcePort and TargetPort both stay null, while the port
        /// names are still set.
        /// </summary>
        public BlockLinkModel(BlockModel source, BlockModel target, int sourcePortId, int targetPortId)
            : base(source, target)
        {
            IPort sourcePort = source.TemplateBlock.Ports.FirstOrDefault(p => p.Id == sourcePortId);
            IPort targetPort = target.TemplateBlock.Ports.FirstOrDefault(p => p.Id == targetPortId);
            SourcePortName = source.TemplateBlock.Connectors.First(c => c.PortId == sourcePortId).Name;
            TargetPortName = target.TemplateBlock.Connectors.First(c => c.PortId == targetPortId).Name;
            if (sourcePort != null && targetPort != null)
            {
                SourcePort = sourcePort;
                TargetPort = targetPort;
            }            
        }
        #endregion

        #region ConnectorProxy Source and Target Port Names - For TemplateBlock Serialization/Deserialization
        public string SourcePortName
        {
            get { return _SourcePortName; }
            set
            {
                _SourcePortName = value;
                OnPropertyChanged("SourcePortName");
            }
        }

        public string TargetPortName
        {
            get { return _TargetPortName; }
            set
            {
                _TargetPortName = value;
                OnPropertyChanged("TargetPortName");
            }
        }
        #endregion
    }
}
