/*
 * Wraps a TemplateBlock as a diagram node. Almost every IBlock and IBaseBlock member is an
 * explicit implementation that reads through to the TemplateBlock, so the template must be set,
 * which the constructor does. The user comment either belongs to this node alone or, when the
 * template marks it as synced, is stored on the template and shared. A handler on the template's
 * PropertyChanged re-raises UserComment so that bound views refresh when the shared text changes.
 */
using FenriRix.Base;
using FenriRix.CustomControls;
using FenriRix.Base.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using FenriRix.UIHelperClasses;
using System.Windows;
using System.ComponentModel;

namespace FenriRix.Models
{
    public class BlockModel : NodeViewModelBase, IBlock
    {
        #region Private Members
        private TemplateBlock _TemplateBlock;
        private int _Number;
        private string _UserComment;
        private bool _UserCommentEditMode;
        #endregion

        #region Public Properties
        int IBaseBlock.Id => TemplateBlock.BlockId;

        int IBlock.BlockOrder => TemplateBlock.BlockOrder;

        int IBlock.BlockTabId => TemplateBlock.BlockTabId;
        int IBlock.BlockSubTabId => TemplateBlock.BlockSubTabId;
        int IBaseBlock.Number
        {
            get { return Number; }
        }

        string IBlock.DisplayName
        {
            get { return TemplateBlock.DisplayName; }
        }
        string IBlock.Description => TemplateBlock.Description;
        
        String IBlock.DetailedDescription => TemplateBlock.DetailedDescription;

        bool IBlock.UseOnce => TemplateBlock.UseOnce;

        bool IBlock.RequiresProMode => TemplateBlock.RequiresProMode;

        string IBlock.GraphicOneTextLineOne => TemplateBlock.GraphicTextLine1;

        string IBlock.GraphicOneTextLineTwo => TemplateBlock.GraphicTextLine2;

        string IBlock.HexColor => TemplateBlock.HexColor;

        IEnumerable<IPort> IBlock.Ports
        {
            get
            {
                return TemplateBlock.Ports;
            }
            set
            {
                // The incoming sequence is copied into a new list, so later changes to the
                // caller's sequence do not reach the template.
                TemplateBlock.Ports = value.ToList();
            }
        }

        IEnumerable<string> IBlock.ParameterIds
        {
            get
            {
                // Only RegularParameter entries count, and Distinct removes repeated names.
                return TemplateBlock.Parameters.OfType<RegularParameter>().Select(rp => rp.Name).Distinct();
            }
        }

        public IEnumerable<IBitParameter> BitParameters
        {
            get { return TemplateBlock.Parameters.OfType<IBitParameter>(); }
        }


        /// <summary>
        /// Maps each hidden RegularParameter's name to its HiddenSetValue. Unlike ParameterIds this
        /// uses no Distinct, so two hidden parameters with the same name make ToDictionary throw.
        /// </summary>
        Dictionary<string, int> IBlock.HiddenParameterIdsAndValues => TemplateBlock.Parameters.OfType<RegularParameter>().Where(p => p.IsHidden).Select(t => new { Name = t.Name, HiddenSetValue = t.HiddenSetValue }).ToDictionary(t => t.Name, t => t.HiddenSetValue);
        Dictionary<string, int> IBlock.AnalogOutputParameterIdsAndValues => TemplateBlock.AnalogOutputParameterIdsAndValues;

        Byte[] IBlock.Image => TemplateBlock.Image;

        Point IBlock.Position => Position;

        bool IBlock.IsCommentSynced => TemplateBlock.IsCommentSynced;

        int? IBlock.BlockPairGroupId => TemplateBlock.BlockPairGroupId;

        string IBlock.HelpFileLink => TemplateBlock.HelpFileLink;

        bool IBlock.SimulatedInputEnabled => this.TemplateBlock.SimulatedInputEnabled;

        public TemplateBlock TemplateBlock
        {
            get { return _TemplateBlock; }
            set
            {
                _TemplateBlock = value;
                OnPropertyChanged("TemplateBlock");
            }
        }

        public int Number
        {
            get { return _Number; }
            set { _Number = value;
                OnPropertyChanged("Number");
            }
        }

        public string UserComment
        {
            get
            {
                // IsCommentSynced is read on every get and set. Switching it on the template
                // therefore changes which comment this node shows, and no text is copied between
                // the two stores.
                if (TemplateBlock.IsCommentSynced)
                {
                    return TemplateBlock.SyncedUserComment;
                }
                else
                {
                    return _UserComment;
                }
            }
            set
            {
                if (TemplateBlock.IsCommentSynced)
                {
                    TemplateBlock.SetSyncedComment(value);
                }
                else
                {
                    // The template is told of a change only when the local text really differs,
                    // and before the new text is stored. PropertyChanged below is raised either
                    // way.
                    if (_UserComment != value)
                    {
                        TemplateBlock.UpdatedUserComment();
                    }

                    _UserComment = value;
                }
                OnPropertyChanged("UserComment");
            }
        }

        public bool UserCommentEditMode
        {
            get
            {
                return _UserCommentEditMode;
            }
            set
            {
                _UserCommentEditMode = value;
                OnPropertyChanged("UserCommentEditMode");
            }
        }
        #endregion

        #region Constructor
        public BlockModel(TemplateBlock templateBlock)
        {
            TemplateBlock = templateBlock;
            // The handler reads the TemplateBlock property, which here is the same object that
            // raises the event.
            TemplateBlock.PropertyChanged += TemplateBlockOnPropertyChanged;
        }
        #endregion

        #region Private Methods

        private void TemplateBlockOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {

            // Only synced comment changes are passed on. An unsynced node shows its own
            // _UserComment, so the template's text does not affect it.
            if (propertyChangedEventArgs.PropertyName == "SyncedUserComment" && TemplateBlock.IsCommentSynced)
            {
                OnPropertyChanged("UserComment");
            }
            
        }
        #endregion
    }
}
