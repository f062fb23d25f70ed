namespace FenriRix.Base
{
    /// <summary>
    /// Serial, UsbGem and SerialAndUsb are all 5, so they compare equal and converting 5 to a name
    /// gives only one of them. 9 is not used.
    /// </summary>
    public enum ConnectionMethod
    {
        Tcp = 1,
        Tcp2 = 2,
        Tcp3 = 3,
        Tcp4 = 4,
        Serial = 5,
        Serial2 = 6,
        Serial3 = 7,
        Serial4 = 8,
        UsbCosmos = 10,
        Simulation = 999,
        UsbGem = 5,
        SerialAndUsb = 5,
        // Names used by the communication engine (logical port ranges TCP..TCPIP_3 and
        // RS485..USB), the drive state engine and the program.
        TCP = Tcp,
        Ethernet = Tcp,
        TCPIP_3 = Tcp4,
        RS485 = Serial,
        Rs485 = Serial,
        USB = UsbCosmos,
        Usb = UsbCosmos,
        USBHid = UsbCosmos,
        LocalSimulator = Simulation
    }
}
