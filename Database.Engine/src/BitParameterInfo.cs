/*
 * Describes a named bit field inside a block's parameter and exposes it through IBitParameter. The
 * name and selection list come straight from its own columns and collection. The base parameter
 * name comes from its block-parameter relationship, and the description comes from the text
 * resources by DescriptionId.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using FenriRix.Base;
using FenriRix.Base.Data;
using RenvarelLib;
using RenvarelLib.Threading;
using RenvarelLib.Logging;

namespace Database.Engine.Model
{
    public class BitParameterInfo : IBitParameter
    {
        public BitParameterInfo()
        {
            BitParameterSelectValues = new HashSet<BitParameterSelectValue>();
        }

        #region IBitParameter implementation

        public string Name
        {
            get { return this.BitParameterName; }
        }

        public string BaseParameterName
        {
            get
            {
                // Needs BlockParameterRelationship and its Parameter to be loaded; a null at
                // either step throws here.
                return this.BlockParameterRelationship.Parameter.ParameterName;
            }
        }

        public string Description
        {
            // Looks the text up in the current UI culture, using the fallbacks in
            // Resources.GetTextValue, and gives null when no text exists for DescriptionId.
            get { return Resources.GetTextValue(this.DescriptionId, null); }
        }

        public IEnumerable<IBitParameterSelection> Selections
        {
            get { return this.BitParameterSelectValues; }
        }

        #endregion IBitParameter implementation

        // Columns
        public int Id { get; set; }

        public int BlockParameterRelationshipId { get; set; }

        public string BitParameterName { get; set; }

        public string BitMask { get; set; }

        public int DescriptionId { get; set; }
        // Navigation properties

        public virtual BlockParameterRelationship BlockParameterRelationship { get; set; }

        public virtual TextResourceKey TextResourceKey { get; set; }

        public virtual ICollection<BitParameterSelectValue> BitParameterSelectValues { get; set; }
    }
}
