/*
 * Register-level access to a drive, and control of a drive simulation. Initialize returns a
 * CommunicationInitializeResult, whose FailSilently value still needs Deinitialize; reads and
 * writes report success as a bool and hand data back through out parameters.
 */
using FenriRix.Base.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace FenriRix.Base
{
    /// <summary>
    /// InheritedExport makes MEF export every implementing class under this interface, so
    /// implementers need no export attribute of their own.
    /// </summary>
    [InheritedExport]
    public interface ICommunicationEngine
    {
        bool IsSimulationActive { get; }
        CommunicationInitializeResult Initialize(ConnectionInitializationProperties connectionProperties);
        bool Connect(ConnectionInfo settings);
        bool Disconnect();
        bool GetIsConnected();
        bool GetRegisterValue(int register, bool isConnectionParameter, out ushort value, bool suppressComErrors = false);
        /// <summary>
        /// The count is given in registers, while the data comes back as bytes.
        /// </summary>
        bool GetContinuousRegisterValues(int register, bool areConnectionParameters, uint noOfRegisters, out byte[] data);
        bool GetParameterValue(IParameter parameter, bool isConnectionParameter, out ushort value);
        bool SetRegisterValue(int register, bool isConnectionParameter, ushort value);
        bool SetContinuousRegisterValues(int register, bool areConnectionParameters, byte[] data);
        bool SetParameterValue(IParameter parameter, bool isConnectionParameter, ushort value);
        bool GetParameterValues(List<IParameter> parameters, bool areConnectionParameters, out Dictionary<IParameter, ushort> values);
        bool SetSimulatedValue(int portValue, int simulatedValue);
        /// <summary>
        /// Unlike the other getters, this returns an int as well as the out value.
        /// </summary>
        int GetSimulatedValue(int portValue, out int result);
        bool ResetSimulatedValue(int portValue);
        bool StartSimulation(uint frequency, uint interval);
        bool StopSimulation();
        bool StepSimulation(uint frequency, uint interval);
        bool ResetSimulation();
        /// <summary>
        /// Returns one bool for each parameter instead of a single bool, so results are reported
        /// parameter by parameter.
        /// </summary>
        Dictionary<IParameter, bool> SetParameterValues(Dictionary<IParameter, ushort> parameterValues, bool areConnectionParameters);
        void SetConnectionMethod(ConnectionMethod method);
        event EventHandler<NotificationPopupType> NotificationPopupEvent;
        event EventHandler<int> GenericCommErrorNotificationPopupEvent;
        event EventHandler CmServerDeviceListNoUnavailableEvent;
        bool IsApiInitialized();
        void Deinitialize();
    }
}
