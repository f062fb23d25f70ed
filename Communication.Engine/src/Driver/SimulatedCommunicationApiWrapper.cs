/*
 * Wraps a native DLL for simulation, with each operation fetching a Cdecl delegate through
 * GetUnmanagedDelegate and calling it. A return of 0 is mapped to success. Opening and closing
 * never touch the native side: open hands out a fixed handle and close clears it.
 * SendCustomMessage appends a CRC16 to the caller's bytes before passing them to the native send
 * function.
 */
using Communication.Engine.Driver.DataStructures;
using Communication.Engine.Driver.Utilities;
using FenriRix.Base;
using System;
using System.Runtime.InteropServices;

namespace Communication.Engine.Driver
{
    public class SimulatedCommunicationApiWrapper : CommunicationApiWrapperBase
    {
        public SimulatedCommunicationApiWrapper(IntPtr dllPointer) : base(dllPointer) { }

        /// <summary>
        /// No native call is made; the handle is the fixed non-zero value 999.
        /// </summary>
        public override DriveConnection OpenConnection(DriveConnectionSettings driveConnectionSettings)
        {
            return new DriveConnection
            {
                Settings = driveConnectionSettings,
                ConnectionHandle = new IntPtr(999)
            };
        }

        public override bool CloseConnection(ref DriveConnection connection)
        {
            // The connection is passed by ref, so the caller's own handle becomes IntPtr.Zero, and
            // the result is always true.
            connection.ConnectionHandle = IntPtr.Zero;
            return true;
        }
        public bool WriteSimulatedValue(int portValue, int simulatedValue)
        {
            try
            {
                // The int value widens to the delegate's long parameter; only cast and overflow
                // exceptions are turned into false, and any other exception propagates.
                return GetUnmanagedDelegate<Dwez_SimulateInput>()(portValue, simulatedValue) == 0;
            }
            catch (Exception exception) when (exception is InvalidCastException || exception is OverflowException)
            {
                return false;
            }
        }

        public int ReadSimulatedValue(int portValue, out int result)
        {
            try
            {
                // The native status code goes to result, the flag output is discarded, and the
                // long value is the return value.
                result = (int)GetUnmanagedDelegate<Dwez_SimulateStatus>()(portValue, out _, out var data);
                // A value outside int range throws OverflowException, which the catch below
                // reports as result 1 and value 0.
                return checked((int)data);
            }
            catch (Exception exception) when (exception is InvalidCastException || exception is OverflowException)
            {
                result = 1;
                return 0;
            }
        }

        public bool StartSimulation(uint frequency, uint interval)
        {
            return GetUnmanagedDelegate<Dwez_ExeProgramFunc>()(frequency, interval) == 0;
        }

        public bool StopSimulation()
        {
            return GetUnmanagedDelegate<Dwez_StopProgramFunc>()() == 0;
        }

        /// <summary>
        /// Calls the same native function with the same arguments as StartSimulation.
        /// </summary>
        public bool StepSimulation(uint frequency, uint interval)
        {
            return GetUnmanagedDelegate<Dwez_ExeProgramFunc>()(frequency, interval) == 0;
        }

        public bool ResetSimulatedValue(int blockNumber)
        {
            // blockNumber is passed as the delegate's connno parameter.
            return GetUnmanagedDelegate<Dwez_SimulateReset>()(blockNumber) == 0;
        }

        public override uint SendCustomMessage(ref DriveConnection connection, ConnectionMethod connMethod, byte[] message, [In, Out] ref byte[] response)
        {
            try
            {
                // Two CRC bytes, low byte first, are appended after the message: a 6-byte message
                // is sent as an 8-byte buffer.
                var crcBytes = CRC16Calculator.calculate(message);

                var msg = new byte[message.Length + crcBytes.Length];
                Buffer.BlockCopy(message, 0, msg, 0, message.Length);
                Buffer.BlockCopy(crcBytes, 0, msg, message.Length, crcBytes.Length);

                var pointer = IntPtr.Zero;

                // The native status is returned unchanged, response is filled on the native side,
                // and the size pointer output is discarded.
                return GetUnmanagedDelegate<SendMemobusMessage>()(msg, msg.Length, response, out pointer);
            }
            catch
            {
                // Any exception, including from the CRC step, becomes status 1.
                return 1;
            }
        }

        public bool InitializeDll()
        {
            // The native init is called with terminal id 0xffff.
            return GetUnmanagedDelegate<InitDLL>()(0xffff) == 0;
        }

        #region Delegates.

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        private delegate uint Dwez_ExeProgramFunc(uint frequency, uint interval);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        private delegate uint Dwez_SimulateInput(int connno, long value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        private delegate uint Dwez_SimulateReset(int connno = 0);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        private delegate uint Dwez_SimulateStatus(int connno, out int flag, out long value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        private delegate uint Dwez_StopProgramFunc();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint InitDLL(int terminalId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        private delegate uint SendMemobusMessage(byte[] CmdBuf_y, int CmdBuf_Size, [Out] byte[] ResBuf, out IntPtr RefBufSize);

        #endregion Delegates.
    }
}
