/*
 * Exceptions whose Message is text meant for the user. UserMessageException returns the message
 * exactly as passed. InvalidParameterException puts the parameter name and value into a standard
 * error line and, when a message was given, adds it after a blank line.
 */
using System;

namespace JALVAVEL.Setup.UI
{
    class UserMessageException : Exception
    {
        protected string _message;

        public UserMessageException(string message, Exception innerException = null) : base(message, innerException)
        {
            _message = message;
        }

        public override string Message { get { return _message; } }
    }

    class InvalidParameterException : UserMessageException
    {
        string _param;
        string _value;
        internal InvalidParameterException(string paramName, object paramValue, string message = null, Exception innerException = null) : base(message, innerException)
        {
            _param = paramName;
            _value = paramValue?.ToString() ?? string.Empty;
        }

        public override string Message
        {
            get { return string.Format(Resource.Error_Invalid_Parameter_Value, _param, _value) + (!string.IsNullOrEmpty(_message) ? "\r\n\r\n" + _message : string.Empty); }
        }
    }
}
