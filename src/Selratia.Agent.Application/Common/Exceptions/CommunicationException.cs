/*
 * Wraps another exception and reports that exception's message as its own, so inner must not be
 * null.
 */
namespace Selratia.Agent.Application.Common.Exceptions;

public class CommunicationException : Exception
{
    public CommunicationException(Exception inner) : base(null, inner)
    {
    }

    public override string Message => InnerException.Message;
}
