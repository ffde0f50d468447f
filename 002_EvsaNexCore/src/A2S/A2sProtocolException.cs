/*
 * Raised by A2sClient for unexpected reply types or endless challenges.
 */
namespace EvsaNex.Core.A2S;

public sealed class A2sProtocolException : Exception
{
    public A2sProtocolException(string message) : base(message)
    {
    }
}
