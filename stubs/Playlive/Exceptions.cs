// Stand-in for the Playlive SDK's error types, as the stand-in server raises them.
using System;

namespace Selrolor.Playlive
{
    public class PlayliveException : Exception
    {
        public PlayliveException(string message) : base(message) { }
    }

    /// <summary>The requested object does not exist (unknown id, no session account, ...).</summary>
    public class UndefinedObjectException : PlayliveException
    {
        public UndefinedObjectException(string message) : base(message) { }
    }

    /// <summary>The operation is not allowed in the object's current state (e.g. too little currency).</summary>
    public class InvalidOperationException : PlayliveException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    /// <summary>No valid session, or the session may not touch that object.</summary>
    public class IllegalAccessException : PlayliveException
    {
        public IllegalAccessException(string message) : base(message) { }
    }

    public class ServerUnreachableException : PlayliveException
    {
        public ServerUnreachableException(string message) : base(message) { }
    }

    public class ServerIsBusyException : PlayliveException
    {
        public ServerIsBusyException(string message) : base(message) { }
    }

    public class NotQualifiedException : PlayliveException
    {
        public NotQualifiedException(string message) : base(message) { }
    }

    /// <summary>The same idempotency id was used before for a different request.</summary>
    public class PreconditionFailedException : PlayliveException
    {
        public PreconditionFailedException(string message) : base(message) { }
    }

    public class EntityTooBigException : PlayliveException
    {
        public EntityTooBigException(string message) : base(message) { }
    }

    public class BodyTooLargeException : PlayliveException
    {
        public BodyTooLargeException(string message) : base(message) { }
    }

    public class URITooLargeException : PlayliveException
    {
        public URITooLargeException(string message) : base(message) { }
    }

    public class ProtocolBrokenException : PlayliveException
    {
        public ProtocolBrokenException(string message) : base(message) { }
    }

    public class InvalidArgumentException : PlayliveException
    {
        public readonly string Argument;
        public readonly string Value;

        public InvalidArgumentException(string argument, string value, string message) : base(message)
        {
            Argument = argument;
            Value = value;
        }
    }
}
