using System;
using FenriRix.Base;

namespace Database.Engine.Model
{
    /// <summary>
    /// A read/write value pair for a connection type that needs special handling.
    /// </summary>
    public class SpecialConnectionInfo : ISpecialConnection
    {
        // Columns
        public int Id { get; set; }

        public int SpecialConnectionTypeId { get; set; }

        public int? WriteConnectionValue { get; set; }

        public int? ReadConnectionValue { get; set; }

        // Navigation properties
        public virtual SpecialConnectionInfoType SpecialConnectionInfoType { get; set; }

        #region ISpecialConnection implementation

        /// <summary>
        /// The type of special connection.
        /// See: <see cref="SpecialConnectionType"/>
        /// </summary>
        SpecialConnectionType ISpecialConnection.Type
        {
            get
            {
                // Undefined type ids map to the enum default instead of an out-of-range value.
                if (Enum.IsDefined(typeof(SpecialConnectionType), this.SpecialConnectionTypeId))
                    return (SpecialConnectionType)this.SpecialConnectionTypeId;

                return default(SpecialConnectionType);
            }
        }

        /// <summary>
        /// The value to be sent when the connection is 'on'.
        /// </summary>
        int ISpecialConnection.WriteValue
        {
            // A null column is reported as 0, which cannot be told apart from a stored 0.
            get { return this.WriteConnectionValue ?? 0; }
        }

        /// <summary>
        /// The value read back to indicate that the connection is 'on'.
        /// </summary>
        int ISpecialConnection.ReadValue
        {
            get { return this.ReadConnectionValue ?? 0; }
        }

        #endregion  
    }
}
