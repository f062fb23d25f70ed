/*
 * Exception type that adds nothing beyond what Exception itself provides.
 */
using System;
using System.Xml.Serialization;

namespace FenriRix.Base.CustomExceptions
{
    public class ConnectionTimeoutException : Exception
    {
        public ConnectionTimeoutException()
        {
        }
    }
}
