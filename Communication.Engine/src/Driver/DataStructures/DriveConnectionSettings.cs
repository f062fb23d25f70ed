/*
 * Holds the managed settings for one drive connection and turns them into the packed
 * ConnectionParametersStruct that is handed to native code. ToStruct first builds exactly
 * MaxRelayCount (8) relay entries, because the marshalled RelayPathList has SizeConst 8, by
 * padding or cutting the managed list. It then converts each entry and copies the scalar
 * properties, casting them to the struct's field widths.
 */
using FenriRix.Base;
using System.Collections.Generic;

namespace Communication.Engine.Driver.DataStructures
{
    public class DriveConnectionSettings
    {
        internal ConnectionParametersStruct ToStruct()
        {
            // Starts as 8 null slots; a branch below fills some or all of them.
            var relayLists = new RelayParameters[Dwez_Defines.MaxRelayCount];
            // Covers 1 to 7 relays: for example, 3 relays fill slots 0-2 and leave slots 3-7 null
            // for the conversion loop.
            if (RelayPathList.Count < Dwez_Defines.MaxRelayCount && RelayPathList.Count > 0)
            {
                for (var i = 0; i < RelayPathList.Count; i++)
                {
                    relayLists[i] = RelayPathList[i];
                }
            }
            else if (RelayPathList.Count == Dwez_Defines.MaxRelayCount)
            {
                // ToArray gives a new 8-element array, which keeps the required length.
                relayLists = RelayPathList.ToArray();
            }
            else if (RelayPathList.Count > Dwez_Defines.MaxRelayCount)
            {
                // Only the first 8 relays are kept; any later ones are dropped.
                for (var i = 0; i < Dwez_Defines.MaxRelayCount; i++)
                {
                    relayLists[i] = RelayPathList[i];
                }
            }
            else
            {
                // Reached only for an empty list, so all 8 slots become all-zero relays.
                for (var i = 0; i < Dwez_Defines.MaxRelayCount; i++)
                {
                    relayLists[i] = new RelayParameters
                    { DeviceId = 0x00, LineNumber = 0x00, ModuleAddress = 0x00 };
                }
            }


            // Must hold exactly MaxRelayCount elements to match the marshalled array size.
            var relayStructLists = new RelayParametersStruct[Dwez_Defines.MaxRelayCount];
            for (var i = 0; i < Dwez_Defines.MaxRelayCount; i++)
            {
                // A slot left null by a partly filled list gives an all-zero relay entry.
                relayStructLists[i] = relayLists[i]?.ToStruct() ?? new RelayParametersStruct();
            }

            // RelayCount is copied as set and is not derived from RelayPathList.Count, so the
            // caller keeps the two consistent.
            return new ConnectionParametersStruct
            {
                ConnectionMethod = (ushort)ConnectionMethod,
                Timeout = Timeout,
                LogonTimeout = LogonTimeout,
                RetryFrequency = (ushort)RetryFrequency,
                CommAttribute = Attribute,
                DataDirection = (byte)DataDirection,
                UnitNumber = (ushort)UnitNo,
                IpAddress = IpAddress,
                RelayCount = RelayCount,
                RelayPathList = relayStructLists,
                DeviceNumber = (ushort)DeviceNo,
                NetworkNumber = (ushort)NetworkNumber,
                StationNumber = (ushort)StationNumber,
            };
        }

        public DataDirection DataDirection { get; set; }
        public uint RetryFrequency { get; set; }
        public byte Attribute { get; set; }
        public uint UnitNo { get; set; }
        public uint DeviceNo { get; set; }
        public uint IpAddress { get; set; }
        public uint NetworkNumber { get; set; }
        public uint StationNumber { get; set; }
        public ConnectionMethod ConnectionMethod { get; set; } = ConnectionMethod.Tcp;
        /// <summary>
        /// Both timeouts default to 3 * 1000 = 3000.
        /// </summary>
        public uint Timeout { get; set; } = 3 * 1000;
        public uint LogonTimeout { get; set; } = 3 * 1000;
        public List<RelayParameters> RelayPathList { get; set; } = new List<RelayParameters>();
        public byte RelayCount { get; set; }
    }

}
