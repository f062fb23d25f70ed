/*
 * Declares the engine's notification events, raised by the connection code for nonzero error codes
 * or when no device list number is free, and holds the real and simulated wrappers that Initialize
 * creates.
 */
using System;
using Communication.Engine.Driver;
using Communication.Engine.Driver.DataStructures;
using RenvarelLib.Events;
using RenvarelLib.Logging;
using FenriRix.Base;
using FenriRix.Base.Enums;
using Microsoft.Win32;

namespace Communication.Engine
{
    public partial class CommunicationEngine : ICommunicationEngine
    {
        #region Events

        public event EventHandler<NotificationPopupType> NotificationPopupEvent;
        public event EventHandler<int> GenericCommErrorNotificationPopupEvent;
        public event EventHandler CmServerDeviceListNoUnavailableEvent;

        #endregion

        private CommunicationApiWrapper CommunicationApiWrapper;
        private SimulatedCommunicationApiWrapper SimulatedCommunicationApiWrapper;
    }
}
