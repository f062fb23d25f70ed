/*
 * Event data carrying the UpdateInformation for an automatic-update popup; the parameterless
 * constructor leaves it null.
 */
using System;
using FenriRix.Web.Common;

namespace FenriRix.Base.UIHelperClasses
{
    public class AutomaticUpdatePopupEventArgs : EventArgs
    {
        public AutomaticUpdatePopupEventArgs()
        {
        }

        public AutomaticUpdatePopupEventArgs(UpdateInformation updateInformation)
        {
            UpdateInformation = updateInformation;
        }

        public UpdateInformation UpdateInformation { get; set; }
    }
}
