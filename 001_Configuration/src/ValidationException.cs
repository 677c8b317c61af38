using System;

namespace Configuration
{
    /// <summary>
    /// Input that cannot be accepted; Payload carries the code and arguments for ErrorText.
    /// </summary>
    internal sealed class ValidationException : Exception
    {
        public ValidationException(EventCode code, params string[] parameters)
            : this(new Payload(code, parameters))
        {
        }

        private ValidationException(Payload payload)
            : base(ErrorText.GetMessage(payload))
        {
            Payload = payload;
        }

        public Payload Payload { get; }
    }
}
