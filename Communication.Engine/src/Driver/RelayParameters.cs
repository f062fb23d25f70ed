/*
 * Holds three byte-sized relay addressing values and copies them field by field to and from
 * RelayParametersStruct.
 */
using System;

namespace Communication.Engine.Driver
{
    public class RelayParameters
    {
        public Byte LineNumber;
        public Byte DeviceId;
        public Byte ModuleAddress;
        
        /// <summary>
        /// Leaves all three fields at zero for the caller to set.
        /// </summary>
        public RelayParameters() { }

        internal RelayParameters(RelayParametersStruct relayParametersStruct)
        {
            LineNumber = relayParametersStruct.LineNumber;
            DeviceId = relayParametersStruct.DeviceId;
            ModuleAddress = relayParametersStruct.ModuleAddress;
        }

        internal RelayParametersStruct ToStruct()
        {
            return new RelayParametersStruct
            {
                LineNumber = LineNumber,
                DeviceId = DeviceId,
                ModuleAddress = ModuleAddress
            };
        }
    }
}
