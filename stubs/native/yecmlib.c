/* Stand-in for YeCmLib.dll, the library of the drive maker's communication platform that the
 * communication engine loads before CMIF.dll (001 CommunicationEngine.ConnectionMethods.cs).
 * The engine calls nothing in it, so it exports nothing; the CMIF.dll stand-in does its work itself. */
