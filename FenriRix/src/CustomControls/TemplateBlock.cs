/*
 * Diagram node view model for one block: it holds the block's descriptive data, ports, parameters,
 * simulated value and analog output selection, and raises property change notifications for
 * bindings. Assigning Ports runs SetupPorts, which rebuilds the ConnectorProxy list, with inputs
 * at x 0 and outputs at x 1, and sets IsLogicBlock from the first output's type. IsLogicBlock then
 * decides how SimulatedValue is truncated and what integer it reports. The two analog output maps
 * link parameter names to trigger values and to select-value texts.
 * UpdateAnalogOutputSelectedValue uses them to choose the selection, and DisplayParameters uses
 * that selection to filter Parameters. Events report simulated value, force, selection and comment
 * changes to listeners.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using RenvarelLib.Events;
using RenvarelLib.Threading;
using FenriRix.Base;
using FenriRix.Base.Data;
using FenriRix.Models;
using FenriRix.UIHelperClasses;
using FenriRix.Utilities;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using Telerik.Windows.Diagrams.Core;
using Telerik.Windows.Controls;

#endregion

namespace FenriRix.CustomControls
{
    public class TemplateBlock : NodeViewModelBase
    {
        #region Fields

        /// <summary>
        /// Marker text that GraphicTextLine1 and GraphicTextLine2 store as null, so a line given
        /// this marker shows no text.
        /// </summary>
        private const string BLANK_TEXT = "XBLANKX";

        private int _BlockId;
        private int _BlockOrder;
        private int _BlockTabId;
        private int _BlockSubTabId;
        private double _SimulatedValue;
        private string _DisplayName;
        private string _Description;
        private string _DetailedDescription;
        private bool _UseOnce;
        private string _GraphicTextLine1;
        private string _GraphicTextLine2;
        private string _HexColor;
        private byte[] _Image;
        /// <summary>
        /// Maps a parameter name to the parameter value that routes the block to an analog output;
        /// a non-empty map is what makes IsAnalogOutputAssignable true.
        /// </summary>
        private Dictionary<string, int> _AnalogOutputParameterIdsAndValues;
        /// <summary>
        /// Maps the same parameter names to the text of their AnalogOutputSelectValue, so a
        /// selection can be traced back to its parameter and the reverse.
        /// </summary>
        private Dictionary<string, string> _AnalogOutputParameterIdsAndSelectValues;
        private SynchronizedObservableCollection<AnalogOutputSelectValue> _AnalogOutputSelectValues;
        private AnalogOutputSelectValue _AnalogOutputSelectedValue;
        /// <summary>
        /// Public field queried by both analog output filters, so it must be set before
        /// DisplayParameters is read on an assignable block.
        /// </summary>
        public IEnumerable<AnalogOutputParameterRelationshipInfo> AnalogOutputParameterRelationships;
        private string _SyncedUserComment;
        private SynchronizedObservableCollection<Parameter> _Parameters;
        private List<IPort> _Ports;
        private SynchronizedObservableCollection<ConnectorProxy> _Connectors;
        /// <summary>
        /// Starts true, so a new block counts as force-enabled until the setter is used.
        /// </summary>
        private bool _ForceEnabled = true;
        private string _HelpFileLink;
        private bool _SimulatedInputEnabled;
        private bool _IsLogicBlock;

        #endregion

        #region Public Properties
        public int BlockId
        {
            get { return _BlockId; }
            set
            {
                _BlockId = value;
                OnPropertyChanged("BlockId");
            }
        }

        public int BlockOrder
        {
            get { return _BlockOrder; }
            set
            {
                _BlockOrder = value;
                OnPropertyChanged("BlockOrder");
            }
        }

        public int BlockTabId
        {
            get { return _BlockTabId; }
            set
            {
                _BlockTabId = value;
                OnPropertyChanged("BlockTabId");
            }
        }

        public int BlockSubTabId
        {
            get { return _BlockSubTabId; }
            set
            {
                _BlockSubTabId = value;
                OnPropertyChanged("BlockSubTabId");
            }
        }

        public double SimulatedValue
        {
            get { return _SimulatedValue; }
            set
            {
                // Logic blocks keep the raw value. Numeric values are cut toward zero to two
                // decimals, so 12.349 becomes 12.34 and -12.349 becomes -12.34. value*100 is first
                // rounded to six places, so 0.29 (28.999999999999996 in binary) stays 0.29.
                var newValue = IsLogicBlock ? value : value >= 0 ? Math.Floor(Math.Round(value*100, 6)) / 100 : Math.Ceiling(Math.Round(value*100, 6)) / 100;

                // Clamp to int.MaxValue / 100 (21474836.47) and int.MinValue / 100 so that
                // newValue * 100 below still fits in an Int32.
                if (newValue > Convert.ToDouble(int.MaxValue) / 100)
                    newValue = Convert.ToDouble(int.MaxValue) / 100;

                if (newValue < Convert.ToDouble(int.MinValue) / 100)
                    newValue = Convert.ToDouble(int.MinValue) / 100;

                // Listeners get an integer: numeric blocks send hundredths, so 12.34 gives 1234;
                // logic blocks send the raw value through Convert.ToInt32, which rounds halves to
                // even, so 0.5 gives 0 and 1.5 gives 2.
                var intValue = IsLogicBlock ? Convert.ToInt32(value) : Convert.ToInt32(newValue*100);

                _SimulatedValue = newValue;
                OnPropertyChanged("SimulatedValue");

                // The event fires only when the block has at least one output port; OutputPorts
                // reads Ports, so Ports must already be set.
                if (OutputPorts.FirstOrDefault() != null)
                    EventHelper.FireEvent(this, SimulatedValueChanged, intValue);
            }
        }

        public bool ForceEnabled
        {
            get { return _ForceEnabled; }
            set
            {
                _ForceEnabled = value;
                OnPropertyChanged("ForceEnabled");
                // Fires on every assignment, even when the value did not change.
                EventHelper.FireEvent(this, ForceEnabledChanged, value);
            }
        }

        public string DisplayName
        {
            get { return _DisplayName; }
            set
            {
                _DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        public string Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                OnPropertyChanged("Description");
            }
        }

        public string DetailedDescription
        {
            get { return _DetailedDescription; }
            set
            {
                _DetailedDescription = value;
                OnPropertyChanged("DetailedDescription");
            }
        }

        public bool UseOnce
        {
            get { return _UseOnce; }
            set
            {
                _UseOnce = value;
                OnPropertyChanged("UseOnce");
            }
        }

        public string UseOnceString
        {
            get
            {
                return _UseOnce
                    ? CultureManager.GetLocalizedString("GeneralText_Yes")
                    : CultureManager.GetLocalizedString("GeneralText_No");
            }
            set
            {
                // The text shows UseOnce, so setting the localized "Yes" sets it and any other
                // text clears it.
                UseOnce = value == CultureManager.GetLocalizedString("GeneralText_Yes");
                // UseOnce raises its own notification; this one refreshes bindings on the
                // localized text.
                OnPropertyChanged("UseOnceString");
            }
        }

        public string GraphicTextLine1
        {
            get { return _GraphicTextLine1; }
            set
            {
                // Any value other than the marker is stored as given.
                _GraphicTextLine1 = value != BLANK_TEXT ? value : null;
                OnPropertyChanged("GraphicTextLine1");
            }
        }

        public string GraphicTextLine2
        {
            get { return _GraphicTextLine2; }
            set
            {
                _GraphicTextLine2 = value != BLANK_TEXT ? value : null;
                OnPropertyChanged("GraphicTextLine2");
            }
        }

        public string HexColor
        {
            get { return _HexColor; }
            set
            {
                _HexColor = value;
                OnPropertyChanged("HexColor");
            }
        }

        public byte[] Image
        {
            get { return _Image; }
            set
            {
                _Image = value;
                OnPropertyChanged("Image");
            }
        }

        /// <summary>
        /// The null-conditional comparison gives false when the map is null, so only a map with at
        /// least one entry counts.
        /// </summary>
        public bool IsAnalogOutputAssignable => AnalogOutputParameterIdsAndValues?.Count > 0;

        public Dictionary<string, int> AnalogOutputParameterIdsAndValues
        {
            get { return _AnalogOutputParameterIdsAndValues; }
            set
            {
                _AnalogOutputParameterIdsAndValues = value;

                OnPropertyChanged("AnalogOutputParameterIdsAndValues");
                // The select-value collection is not rebuilt here; only bindings that depend on
                // the map are told to re-read.
                OnPropertyChanged("AnalogOutputSelectValues");
                OnPropertyChanged("IsAnalogOutputAssignable");
            }
        }

        public Dictionary<string,string> AnalogOutputParameterIdsAndSelectValues
        {
            get { return _AnalogOutputParameterIdsAndSelectValues; }
            set
            {
                _AnalogOutputParameterIdsAndSelectValues = value;

                OnPropertyChanged("AnalogOutputParameterIdsAndSelectValues");
            }
        }

        public SynchronizedObservableCollection<AnalogOutputSelectValue> AnalogOutputSelectValues
        {
            get { return _AnalogOutputSelectValues; }
            set
            {
                _AnalogOutputSelectValues = value;
                OnPropertyChanged("AnalogOutputSelectValues");
            }
        }

        public AnalogOutputSelectValue AnalogOutputSelectedValue
        {
            get
            {
                // Lazily defaults to the entry whose text equals the localized default send-to
                // text; if none matches it stays null and the lookup is tried again on the next
                // read.
                if (_AnalogOutputSelectedValue == null && AnalogOutputSelectValues != null)
                    _AnalogOutputSelectedValue =
                        AnalogOutputSelectValues.FirstOrDefault(
                            v => v.Value == CultureManager.GetLocalizedString("BlockProperties_DefaultSendTo"));

                return _AnalogOutputSelectedValue;
            }
            set
            {
                _AnalogOutputSelectedValue = value;
                // Listeners get the text of the new selection before the bindings refresh.
                // Parameters and DisplayParameters are renotified because the visible parameter
                // set depends on the selection.
                EventHelper.FireEvent(this, AnalogOutputSelectedValueChanged, value.Value);

                OnPropertyChanged("AnalogOutputSelectValues");
                OnPropertyChanged("AnalogOutputSelectedValue");
                OnPropertyChanged("Parameters");
                OnPropertyChanged("DisplayParameters");
            }
        }

        public string SyncedUserComment
        {
            get { return _SyncedUserComment; }
            set
            {
                _SyncedUserComment = value;

                //Set the comment to the other block it is paired to (if it has one)
                if (this is SubroutineTemplateBlock)
                {
                    var subBlock = (SubroutineTemplateBlock) this;

                    // Each call stores its own field first, so when the paired block re-enters
                    // this setter its equality checks see the new value and the chain stops once
                    // both blocks hold it.
                    if (subBlock.SubroutinePage.OutputBlock._SyncedUserComment != value)
                        subBlock.SubroutinePage.OutputBlock.SyncedUserComment = value;
                    else if (subBlock.SubroutinePage.SubroutineBlock._SyncedUserComment != value)
                        subBlock.SubroutinePage.SubroutineBlock.SyncedUserComment = value;
                }

                OnPropertyChanged("SyncedUserComment");
            }
        }

        public bool IsCommentSynced { get; set; }
        public bool RequiresProMode { get; set; }

        /// <summary>
        /// A non-null id makes SetSyncedComment raise SyncedCommentUpdated.
        /// </summary>
        public int? BlockPairGroupId { get; set; }

        public SynchronizedObservableCollection<Parameter> Parameters
        {
            get { return _Parameters; }
            set
            {
                _Parameters = value;

                OnPropertyChanged("Parameters");
                OnPropertyChanged("DisplayParameters");
            }
        }

        public SynchronizedObservableCollection<Parameter> DisplayParameters
        {
            get
            {
                // For assignable blocks a new collection is built on every read, so changes to it
                // do not reach Parameters; for other blocks the stored collection itself is
                // returned.
                var retValue = new SynchronizedObservableCollection<Parameter>();

                if (IsAnalogOutputAssignable)
                {
                    //First get the parameters that matter to this analog output block (PGzzz)
                    retValue.AddRange(GetAnalogOutputBasedRelatedParameters(AnalogOutputSelectedValue));

                    //Now get the block only parameters
                    foreach (var param in _Parameters)
                        if (!IsAnalogOutputRelatedParameter(param) && !(param is RegularParameter regular && regular.IsAnalogOutputParameter))
                            retValue.Add(param);

                    return retValue;
                }

                return _Parameters;
            }
        }

        public List<IPort> Ports
        {
            get { return _Ports; }
            set
            {
                // Assigning the same list instance does nothing. A new list rebuilds Connectors
                // and IsLogicBlock, then refreshes the port descriptions.
                if (_Ports != value)
                {
                    _Ports = value;

                    SetupPorts();
                    UpdatePortDisplayDescriptions();

                    OnPropertyChanged("Ports");
                }
            }
        }

        public IEnumerable<IPort> InputPorts
        {
            // Both views filter on explicit port types and sort by Number, and they are recomputed
            // on each enumeration.
            get { return Ports.Where(p => p.Type == PortType.NumericInput || p.Type == PortType.LogicInput).OrderBy(p => p.Number); }
        }

        public IEnumerable<IPort> OutputPorts
        {
            get { return Ports.Where(p => p.Type == PortType.LogicOutput || p.Type == PortType.NumericOutput).OrderBy(p => p.Number); }
        }

        public SynchronizedObservableCollection<ConnectorProxy> Connectors
        {
            get { return _Connectors; }
            private set
            {
                if (_Connectors != value)
                {
                    _Connectors = value;
                    OnPropertyChanged("Connectors");
                }
            }
        }

        public string HelpFileLink
        {
            get { return _HelpFileLink; }
            set
            {
                _HelpFileLink = value;
                OnPropertyChanged("HelpFileLink");
            }
        }

        public bool SimulatedInputEnabled
        {
            get { return _SimulatedInputEnabled; }
            set
            {
                _SimulatedInputEnabled = value;
                OnPropertyChanged("SimulatedInputEnabled");
            }
        }

        public bool IsLogicBlock
        {
            get { return _IsLogicBlock; }
            set
            {
                _IsLogicBlock = value;
                OnPropertyChanged("IsLogicBlock");
            }
        }
        #endregion

        public event EventHandler SyncedCommentUpdated;
        public event EventHandler CommentUpdated;
        public event EventHandler<string> AnalogOutputSelectedValueChanged;
        public event EventHandler<int> SimulatedValueChanged;
        public event EventHandler<bool> ForceEnabledChanged;

        #region Constructor

        public TemplateBlock(IEnumerable<IPort> ports)
        {
            // ToList gives the block its own list, so the setter's reference check always sees a
            // new value here; SetupPorts then runs again on the same ports.
            Ports = ports.ToList();
            SetupPorts();
        }

        #endregion

        #region Public Methods

        public void ResetAnalogOutputSelectedValue()
        {
            // Reads the backing collection, which must be set. Unlike
            // UpdateAnalogOutputSelectedValue, it raises no AnalogOutputSelectedValueChanged and
            // does not refresh DisplayParameters.
            var defaultValue =
                _AnalogOutputSelectValues.FirstOrDefault(
                    a => a.Value == CultureManager.GetLocalizedString("BlockProperties_DefaultSendTo"));

            _AnalogOutputSelectedValue = defaultValue;
            OnPropertyChanged("AnalogOutputSelectedValue");
        }

        /// <summary>
        /// Update the analog output selected value
        /// </summary>
        public void UpdateAnalogOutputSelectedValue()
        {
            // Takes the value-map pairs in enumeration order and stops at the first whose
            // same-named RegularParameter currently has that selected value. For example, with
            // {P1: 2} and P1 set to 2, the selection becomes the entry whose text the select-value
            // map gives for P1.
            var allValues = AnalogOutputSelectValues.ToList();
            var analogOutputs = AnalogOutputParameterIdsAndSelectValues.ToList();

            foreach (var pair in AnalogOutputParameterIdsAndValues.ToList())
            {
                if (
                    Parameters.ToList().OfType<RegularParameter>().ToList().FirstOrDefault(
                        p => p.Name == pair.Key && p.SelectedValue.Value == pair.Value) != null)
                {
                    _AnalogOutputSelectedValue =
                        allValues.FirstOrDefault(
                            v => v.Value == analogOutputs.FirstOrDefault(a => a.Key == pair.Key).Value);

                    // The event reads the found entry's Value, so the text mapped for the key must
                    // exist in AnalogOutputSelectValues.
                    EventHelper.FireEvent(this, AnalogOutputSelectedValueChanged, _AnalogOutputSelectedValue.Value);

                    OnPropertyChanged("AnalogOutputSelectedValue");
                    OnPropertyChanged("DisplayParameters");
                    return;
                }
            }

            // No parameter matched, so the selection falls back to the default send-to entry,
            // which must exist because the event reads its Value.
            _AnalogOutputSelectedValue =
                AnalogOutputSelectValues.FirstOrDefault(
                    v => v.Value == CultureManager.GetLocalizedString("BlockProperties_DefaultSendTo"));

            EventHelper.FireEvent(this, AnalogOutputSelectedValueChanged, _AnalogOutputSelectedValue.Value);

            OnPropertyChanged("AnalogOutputSelectedValue");
        }

        public void SetSyncedComment(string comment)
        {
            // dirty is taken before the setter runs, because afterwards the two values are always
            // equal.
            var dirty = SyncedUserComment != comment;

            SyncedUserComment = comment;

            // SyncedCommentUpdated fires for any grouped block even when the comment is unchanged;
            // CommentUpdated fires only on a real change.
            if (BlockPairGroupId != null)
                EventHelper.FireEvent(this, SyncedCommentUpdated);

            if (dirty)
                EventHelper.FireEvent(this, CommentUpdated);
        }

        public void UpdatedUserComment()
        {
            // Lets callers raise CommentUpdated for comment edits that do not go through
            // SetSyncedComment.
            EventHelper.FireEvent(this, CommentUpdated);
        }

        public void UpdateParameters()
        {
            // Refreshes bindings after parameters change in place, which the Parameters setter
            // does not see.
            OnPropertyChanged("Parameters");
            OnPropertyChanged("DisplayParameters");
        }

        #endregion

        #region Privare Methods

        private void SetupPorts()
        {
            var connectors = new SynchronizedObservableCollection<ConnectorProxy>();

            // Ports are chosen here by the type's IsInputPort and IsOutputPort extensions.
            // Connectors are named by sorted index (Input0, Input1, …), not by port Number.
            var inputs = Ports.Where(p => p.Type.IsInputPort()).OrderBy(p => p.Number).ToList();

            for (var i = 0; i < inputs.Count; i++)
                connectors.Add(new ConnectorProxy
                {
                    Name = "Input" + i,
                    Position = new Point(0, GetPosition(i + 1, inputs.Count)),
                    Type = inputs[i].Type,
                    Description = inputs[i].DetailedDescription,
                    PortId = inputs[i].Id
                });

            var outputs = Ports.Where(p => p.Type.IsOutputPort()).OrderBy(p => p.Number).ToList();

            for (var i = 0; i < outputs.Count; i++)
                connectors.Add(new ConnectorProxy
                {
                    Name = "Output" + i,
                    Position = new Point(1, GetPosition(i + 1, outputs.Count)),
                    Type = outputs[i].Type,
                    Description = outputs[i].DetailedDescription,
                    PortId = outputs[i].Id
                });

            //Is a logic block if the first output is a logic
            IsLogicBlock = outputs.FirstOrDefault()?.Type == PortType.LogicOutput;

            // The connectors are swapped in as one new collection; a block with no outputs ends up
            // with IsLogicBlock false.
            Connectors = connectors;
        }

        private void UpdatePortDisplayDescriptions()
        {
            foreach (IPort port in Ports)
            {
                // Ports with Id 0 or less keep their DisplayedDescription. For example, port 2 of
                // numeric type with detail "Setpoint" becomes "2 (" + the localized numeric text +
                // "): Setpoint"; other port types leave the type text blank.
                if (port.Id > 0)
                {
                    var portnum = port.Number.ToString();
                    var datatype = "";

                    switch (port.Type)
                    {
                        case PortType.NumericInput:
                            datatype = CultureManager.GetLocalizedString("BlockProperties_Numeric");
                            break;
                        case PortType.LogicInput:
                            datatype = CultureManager.GetLocalizedString("BlockProperties_Logical");
                            break;
                        case PortType.NumericOutput:
                            datatype = CultureManager.GetLocalizedString("BlockProperties_Numeric");
                            break;
                        case PortType.LogicOutput:
                            datatype = CultureManager.GetLocalizedString("BlockProperties_Logical");
                            break;
                    }

                    port.DisplayedDescription = portnum + " (" + datatype + "): " + port.DetailedDescription;
                }
            }
        }

        private SynchronizedObservableCollection<Parameter> GetAnalogOutputBasedRelatedParameters(
            AnalogOutputSelectValue value)
        {
            var retValue = new SynchronizedObservableCollection<Parameter>();

            // The default send-to selection adds no parameters. Otherwise the selection text is
            // mapped back to a parameter name, and if no parameter has that name the result is
            // empty.
            if (value.Value != CultureManager.GetLocalizedString("BlockProperties_DefaultSendTo"))
            {
                //Find the key for the value
                var key =
                    AnalogOutputParameterIdsAndSelectValues.FirstOrDefault(
                        a => a.Value == value.Value).Key;

                var parameter = _Parameters.FirstOrDefault(p => p.Name == key);

                if (parameter == null)
                    return retValue;

                retValue.Add(parameter);

                // Related parameters are appended after the primary one; a relationship that names
                // the primary parameter itself adds it a second time.
                foreach (var param in _Parameters)
                    if (AnalogOutputParameterRelationships.Any(a => a.AnalogOutputName == value.Value && a.ParameterId == param.Name))
                        retValue.Add(param);
            }

            return retValue;
        }

        private bool IsAnalogOutputRelatedParameter(Parameter parameter)
        {
            // Analog output parameters and any parameter named on either side of a relationship
            // count as related, whichever output is selected.
            if (!parameter.IsAnalogOutputParameter)
            {
                if (AnalogOutputParameterRelationships.Any(a => a.ParameterId == parameter.Name || a.AnalogOutputParameterId == parameter.Name))
                    return true;

                return false;
            }
            return true;
        }

        private double GetPosition(int portNumber, int totalPorts)
        {
            // One to three ports use fixed fractions: one port sits at 0.2, not 0.5. Larger counts
            // are spread evenly, so with four ports the positions are 1/5 × n, giving 0.2, 0.4,
            // 0.6 and 0.8.
            switch (totalPorts)
            {
                case 1:
                    return 0.2;
                case 2:
                    return portNumber == 1 ? 0.2 : 0.8;
                case 3:
                    switch (portNumber)
                    {
                        case 1:
                            return 0.2;
                        case 2:
                            return 0.5;
                        case 3:
                            return 0.8;
                    }
                    break;
            }

            return (1.0d / (totalPorts + 1)) * portNumber;
        }
        #endregion
    }
}
