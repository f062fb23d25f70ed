using System.Windows;
using FenriRix.Base;
using FenriRix.Base.Data;
using RenvarelLib;
using RenvarelLib.Threading;
using RenvarelLib.Logging;

namespace Database.Engine.Model
{
    /// <summary>
    /// The analog output the engine hands out. All its members come from the IAnalogOutput
    /// base class, which is a class and not an interface.
    /// </summary>
    public class AnalogOutputInfo : IAnalogOutput
    { }
}
