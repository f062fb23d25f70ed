/*
 * A connection point of a block, exposed as IPort. Its type id maps to the FenriRix.Base.PortType
 * enum, and its texts come from Resources by id. DisplayedDescription combines the port number,
 * its kind and the detailed text, unless a caller has stored a string of its own.
 */
using System;
using System.ComponentModel;
using FenriRix.Base;
using System.Windows;
using RenvarelLib.Logging;
using RenvarelLib.Threading;

namespace Database.Engine.Model
{
    public class Port : IPort
    {
        /// <summary>
        /// Holds the override for DisplayedDescription; null or empty means the composed text is
        /// used.
        /// </summary>
        private string _DisplayedDescription;

        #region Implementation of IPort

        int IPort.Value
        {
            get { return this.PortValue; }
        }

        FenriRix.Base.PortType IPort.Type
        {
            get
            {
                // Ids with no enum member read as the enum's default value rather than raising an
                // error.
                if(Enum.IsDefined(typeof(FenriRix.Base.PortType), this.PortTypeId))
                    return (FenriRix.Base.PortType)this.PortTypeId;

                return default(FenriRix.Base.PortType);
            }
            // Writes the enum's number into PortTypeId, which also changes the kind shown in
            // DisplayedDescription.
            set { this.PortTypeId = (int)value; }
        }

        int IPort.Number
        {
            get { return this.PortNumber; }
        }

        public string Description
        {
            get { return Resources.GetTextValue(this.DescriptionId); }
        }

        public string DetailedDescription
        {
            get
            {
                // Without a details id the short description is reused, so the result is null only
                // when the chosen text is missing.
                return this.DescriptionDetailsId == null ? this.Description : Resources.GetTextValue(this.DescriptionDetailsId.Value);
            }
        }

        public string DisplayedDescription
        {
            get
            {
                // Once set to a non-empty string, that string is returned unchanged. Setting null
                // or empty brings back the composed form.
                if (!string.IsNullOrEmpty(this._DisplayedDescription))
                    return this._DisplayedDescription;

                //"Number (Connection Type): Description of Connection" 

                //preconstruct the (connection type) string
                string connectionType = string.Empty;
                // Numeric inputs and outputs are numeric, logic ones are logical, and any other id
                // leaves empty parentheses. For example: "3 (Logical): Run command".
                switch (this.PortTypeId)
                {
                    case (int)FenriRix.Base.PortType.NumericInput:
                        {
                            connectionType = "Numeric";
                            break;
                        }
                    case (int)FenriRix.Base.PortType.LogicInput:
                        {
                            connectionType = "Logical";
                            break;
                        }
                    case (int)FenriRix.Base.PortType.NumericOutput:
                        {
                            connectionType = "Numeric";
                            break;
                        }
                    case (int)FenriRix.Base.PortType.LogicOutput:
                        {
                            connectionType = "Logical";
                            break;
                        }
                    default:
                        break;
                }

                // A null detailed description prints as empty, giving for example "5 (Numeric): ".
                return string.Format("{0} ({1}): {2}", this.PortNumber, connectionType, this.DetailedDescription);
            }
            set
            {
                this._DisplayedDescription = value;
            }
        }

        #endregion Implementation of IPort

        // Columns
        public int Id { get; set; }

        public int PortValue { get; set; }

        public int BlockId { get; set; }

        /// <summary>
        /// Stored as an int, so ids with no enum member are kept. IPort.Type and the switch in
        /// DisplayedDescription both read this value.
        /// </summary>
        public int PortTypeId { get; set; }

        public int PortNumber { get; set; }

        public int DescriptionId { get; set; }

        public int? DescriptionDetailsId { get; set; }

        // Navigation properties
        public virtual Block Block { get; set; }

        public virtual TextResourceKey TextResourceKey { get; set; }

        /// <summary>
        /// The database table entity, which is not the FenriRix.Base.PortType enum used by
        /// IPort.Type.
        /// </summary>
        public virtual PortType PortType { get; set; }

        /// <summary>
        /// Port has two TextResourceKey navigations; which id column each one follows is set by the
        /// model mapping, not in this class.
        /// </summary>
        public virtual TextResourceKey TextResourceKey1 { get; set; }
    }
}
