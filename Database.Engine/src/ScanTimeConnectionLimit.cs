/*
 * One selectable scan-time setting with the number of connections it allows, plus a description
 * id, a standard-mode flag and a step multiplier. It is exposed as IScanTimeConnectionLimit by
 * renaming SelectValue and NumberOfConnections and by resolving DescriptionId through Resources.
 */
using System.ComponentModel;
using FenriRix.Base;

namespace Database.Engine.Model
{
    public class ScanTimeConnectionLimit : IScanTimeConnectionLimit
    {
        // Columns
        public int Id { get; set; }

        public int SelectValue { get; set; }

        public int NumberOfConnections { get; set; }

        public int DescriptionId { get; set; }

        public bool AvailableInStandard { get; set; }

        public int SingleStepMultiplier { get; set; }

        // Navigation properties
        public virtual TextResourceKey TextResourceKey { get; set; }

        #region IScanTimeConnectionLimit implementation

        /// <summary>
        /// The selectable value
        /// </summary>
        public int Value
        {
            get { return this.SelectValue; }
        }

        /// <summary>
        /// The number of connections for the selectable value
        /// </summary>
        public int ConnectionLimit
        {
            get { return this.NumberOfConnections; }
        }

        public string Description
        {
            // Uses the current UI culture with the Resources fallbacks, and gives null when no
            // text exists for DescriptionId.
            get { return Resources.GetTextValue(this.DescriptionId); }
        }
        #endregion
    }
}
