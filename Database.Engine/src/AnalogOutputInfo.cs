using System.Windows;
using FenriRix.Base;
using FenriRix.Base.Data;
using RenvarelLib;
using RenvarelLib.Threading;
using RenvarelLib.Logging;

namespace Database.Engine.Model
{
    /// <summary>
    /// An empty marker type. Anything IAnalogOutput requires has to be added here.
    /// </summary>
    public class AnalogOutputInfo : IAnalogOutput
    { }
}
