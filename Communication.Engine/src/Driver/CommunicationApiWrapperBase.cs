/*
 * Holds the native library handle, resolves exported functions into delegates by name, and builds
 * register read and write requests that the derived class's SendCustomMessage frames and sends.
 * Reads use function code 0x4E and writes 0x4F, each with a big-endian 16-bit start address, and
 * both try the send up to three times with no pause. Error codes are taken from fixed positions in
 * a 100-byte response buffer. Dispose releases the library handle passed to the constructor.
 */
using FenriRix.Base;
using FenriRix.Base.CustomExceptions;
using System;
using System.Threading;
using System.Runtime.InteropServices;
using Communication.Engine.Driver.DataStructures;
using Communication.Engine.Driver.Utilities;
using RenvarelLib.Logging;

namespace Communication.Engine.Driver
{
    public abstract class CommunicationApiWrapperBase
    {
        #region Structures
        /// <summary>
        /// Pack = 1 removes padding, so the field order and sizes here fix the byte layout passed
        /// to the native custom-message call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
        internal struct CmUserMessageReq
        {
            internal IntPtr SendBuffer;
            internal UInt32 SendSize;
            internal UInt16 ProtocolId;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
        internal struct CmUserMessageAns
        {
            /// <summary>
            /// RecieveBufferSize tells the native side how large ReceiveBuffer is; ResponseSize is
            /// read back as the reply length.
            /// </summary>
            internal UInt32 RecieveBufferSize;
            internal IntPtr ReceiveBuffer;
            internal UInt32 ResponseSize;
        }

        #endregion

        #region Variables

        /// <summary>
        /// Module handle used for every export lookup and released by Dispose.
        /// </summary>
        protected IntPtr CommunicationDll;
        
        #endregion

        #region Constructor

        public CommunicationApiWrapperBase(IntPtr communicationDllPointer)
        {
            CommunicationDll = communicationDllPointer;
        }

        #endregion
         #region Drive management methods

        public abstract DriveConnection OpenConnection(DriveConnectionSettings driveConnectionSettings);
        public abstract bool CloseConnection(ref DriveConnection connection);

        public bool ReadRegister(ref DriveConnection connection, int registerAddress, ConnectionMethod connMethod, bool isConnectionParameter, out byte[] data, out int errorCode)
        {
            return ReadRegisters(ref connection, registerAddress, connMethod, 1, isConnectionParameter,
                        out data, out errorCode);
        }

        public virtual bool ReadRegisters(ref DriveConnection connection, int registerStartAddress,
                                                        ConnectionMethod connMethod, uint readSize,
                                                        bool isConnectionParameter, out byte[] response, out int errorCode)
        {
            var result = false;
            errorCode = 0;
            response = new byte[100];

            try
            {
                // Counts outside 1 to 16 are rejected before any message is built, leaving
                // response as 100 zero bytes.
                if (readSize < 1 || readSize > 0x10)
                    return false;

                var message = new byte[6];

                // Request layout: unit number, function 0x4E, start address high then low byte,
                // then a 2-byte register count whose high byte is always 0. Example: address
                // 0x1234 with 3 registers gives 0x12 0x34 0x00 0x03.
                message[0] = (byte) connection.Settings.UnitNo;
                message[1] = 0x4E;
                message[2] = (byte) ((registerStartAddress & 0xff00) >> 8);
                message[3] = (byte) (registerStartAddress & 0x00ff);
                message[4] = 0;
                message[5] = (byte) (readSize);

                // Two retries mean up to three sends, back to back; only NullReferenceException is
                // caught below, so a ConnectionTimeoutException reaches the caller.
                result = SendMessage(ref connection, connMethod, message, ref response, 2, 0);

                // response[1] holds the reply's function code; 0x83, or 0xCE with a non-zero third
                // byte, puts that byte into errorCode whatever result is.
                if (response[1] == 0x83)
                    errorCode = response[2];

                if (response[1] == 0xCE && response[2] != 0)
                    errorCode = response[2];
            }
            catch (NullReferenceException ex)
            {
                EventLog.LogError("ReadRegisters Error", ex);
            }

            return result;
        }

        /// <summary>
        /// Stops at the first send that returns 0; otherwise it sleeps retryInterval ms before each
        /// further attempt and returns false after retryAttempts + 1 failures.
        /// </summary>
        private bool SendMessage(ref DriveConnection connection, ConnectionMethod connMethod, byte[] message,
            ref byte[] response, int retryAttempts = 0, int retryInterval = 0)
        {
            for (var i = 0; i <= retryAttempts; ++i)
            {
                if (i > 0)
                {
                    Thread.Sleep(retryInterval);
                }

                if (SendCustomMessage(ref connection, connMethod, message, ref response) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        public bool WriteRegister(ref DriveConnection connection, int registerAddress, ConnectionMethod connMethod,
            bool isConnectionParameter, ushort value, out int errorCode)
        {
            var data = new byte[sizeof(ushort)];
            // The value is split high byte first, e.g. 0x01F4 becomes 0x01, 0xF4.
            data[0] = (byte)((value & 0xff00) >> 8);
            data[1] = (byte)(value & 0x00ff);

            return WriteRegisters(ref connection, registerAddress, connMethod, isConnectionParameter, data, out errorCode);
        }

        virtual public bool WriteRegisters(ref DriveConnection connection, int registerStartAddress,
            ConnectionMethod connMethod, bool isConnectionParameter, byte[] data, out int errorCode)
        {
            var result = false;
            errorCode = 0;
            var response = new byte[100];
            var dataLength = data.Length; 

            // Data must have an even length from 2 to 32 bytes, so 1 to 16 registers; anything
            // else returns false with errorCode 0.
            if (dataLength < 2 || 
                dataLength %  sizeof (ushort) == 1 || 
                dataLength > sizeof (ushort) * 0x10)
            {
                return false;
            }

            try
            {
                // Unit number:1
                // Function:1
                // Register address:2
                // Number of registers:2
                // Data Length:1
                // Input Data Length = dataLength;
                var message = new byte[7 + dataLength];

                // Example: 4 data bytes give a register count of 2 in bytes 4 and 5, a byte count
                // of 4 in byte 6, and an 11-byte message.
                message[0] = (byte) connection.Settings.UnitNo; 
                message[1] = 0x4F;
                message[2] = (byte) ((registerStartAddress & 0xff00) >> 8); 
                message[3] = (byte) (registerStartAddress & 0x00ff);
                message[4] = (byte)((dataLength /  sizeof (ushort) & 0xff00) >> 8);
                message[5] = (byte)(dataLength /  sizeof (ushort) & 0x00ff);
                message[6] = (byte)dataLength;

                var count = 0;

                // Copies the data pairs unchanged, so the caller's byte order is what is sent.
                for (var i = 0; i < dataLength / sizeof(ushort); ++i)
                {
                    message[7 + count++] = data[2 * i];
                    message[7 + count++] = data[2 * i + 1];
                }
                
                result = SendMessage(ref connection, connMethod, message, ref response, 2, 0);

                // An exception reply carries the request's function code plus 0x80, here 0xCF, and
                // its third byte becomes errorCode.
                if (message[1] == response[1] - 0x80)
                    errorCode = response[2];

            }
            catch (NullReferenceException ex)
            {
                EventLog.LogError("WriteRegisters Error", ex);
            }
            catch (ConnectionTimeoutException ex)
            {
                // A timeout is logged and reported as false rather than thrown, unlike
                // ReadRegisters.
                RenvarelLib.Logging.EventLog.LogError("WriteRegisters Connection Timeout Error", ex);
                
            }
            

            return result;
        }
        #endregion Read/Write methods
        #region DLL Control
        public virtual bool Dispose()
        {
            try
            {
                // Returns the FreeLibrary result; an exception is logged and gives false.
                return NativeMethods.FreeLibrary(CommunicationDll);
            }
            catch (Exception ex)
            {
                EventLog.LogError("Failed to free parameter library. Exception: {0}", ex);
            }

            return false;
        }

        protected T GetUnmanagedDelegate<T>()
        {
            // The export is looked up by the delegate type's name; a missing export yields a zero
            // pointer, for which GetDelegateForFunctionPointer throws. The cast goes through
            // object because a Delegate cannot be cast directly to an unconstrained T.
            return (T)(object)Marshal.GetDelegateForFunctionPointer(
               NativeMethods.GetProcAddress(CommunicationDll, typeof(T).Name), typeof(T));
        }
        #endregion
        /// <summary>
        /// The derived class frames message, sends it and fills response; SendMessage treats a
        /// return of 0 as success.
        /// </summary>
        public abstract uint SendCustomMessage(ref DriveConnection connection, ConnectionMethod connMethod,
                                                byte[] message, [In, Out] ref byte[] response);
        
    }
}
