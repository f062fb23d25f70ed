/*
 * Gives parameter data from a library: Initialize takes a folder and a library name, and the other
 * members look parameters up by name, write values, and back up or restore EEPROM as a byte array.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace FenriRix.Base
{
    [InheritedExport]
    public interface IParameterEngine
    {
        bool Initialize(string folderPath, string libraryName);
        bool Deinitialize();
        ParameterInfo GetParameterInfo(string parameterName);
        bool SetParameterValue(string parameterName, int value);
        int GetMonitorParameterRegister(string parameterName);
        byte[] BackupEeprom();
        bool RestoreEeprom(byte[] eepromData);
        IList<ParameterInfo> GetAllParameterInfo(List<string> parameterNames);
    }
}
