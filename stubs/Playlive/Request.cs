// Stand-in for the Playlive SDK request model: IRequest<T>, whose Send() is a coroutine that carries
// the call to the in-process stand-in server through the registry's request handler.
using System;
using System.Collections;
using Selrolor.Playlive.Server;

namespace Selrolor.Playlive
{
    public interface IRequest<T>
    {
        IEnumerator Send();
        bool IsFinished { get; }
        bool IsSuccessful { get; }
        T Result { get; }
        Exception Error { get; }
    }

    /// <summary>
    /// A prepared call. Send() hands it to the server when first stepped, so the request carries
    /// its body as it was at sending (as a network call serializes it), and answers when stepped
    /// the second time: yielded in a coroutine, on the next frame. It can also be stepped by hand.
    /// </summary>
    public class PlayliveRequest<T> : IRequest<T>
    {
        readonly Func<PlayliveServer, T> call;
        readonly bool external;

        public PlayliveRequest(Func<PlayliveServer, T> call, bool external = false)
        {
            this.call = call;
            this.external = external;
        }

        public bool IsFinished { get; private set; }
        public bool IsSuccessful { get; private set; }
        public T Result { get; private set; }
        public Exception Error { get; private set; }

        public IEnumerator Send()
        {
            T result = default(T);
            Exception error = null;
            try
            {
                IRequestHandlerFactory factory = external ? Registry.ExternalRequestHandlerFactory : Registry.PlayliveRequestHandlerFactory;
                if (factory == null)
                    throw new ServerUnreachableException("No request handler factory is configured");
                result = factory.CreateHandler().Handle(call);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            yield return null;
            Result = result;
            Error = error;
            IsSuccessful = error == null;
            IsFinished = true;
        }
    }

    public interface IBinaryDownloadRequest : IRequest<byte[]>
    {
    }

    public class BinaryDownloadRequest : PlayliveRequest<byte[]>, IBinaryDownloadRequest
    {
        public BinaryDownloadRequest(Func<PlayliveServer, byte[]> call) : base(call, true) { }
    }
}

namespace Selrolor.Playlive.Request
{
    /// <summary>Platform calls: answered by the in-process server registered for Registry.PlatformURL.</summary>
    public class BestHttpRequestHandlerFactory : IRequestHandlerFactory
    {
        public IRequestHandler CreateHandler() { return new ServerRequestHandler(); }
    }

    /// <summary>External downloads: only the stand-in server's own file URLs are answered; anything else is offline.</summary>
    public class UnityWebRequestHandlerFactory : IRequestHandlerFactory
    {
        public IRequestHandler CreateHandler() { return new ServerRequestHandler(); }
    }
}

namespace Selrolor.Playlive
{
    public interface IRequestHandlerFactory
    {
        IRequestHandler CreateHandler();
    }

    public interface IRequestHandler
    {
        T Handle<T>(Func<PlayliveServer, T> call);
    }

    class ServerRequestHandler : IRequestHandler
    {
        public T Handle<T>(Func<PlayliveServer, T> call)
        {
            if (Registry.PlatformURL == null)
                throw new ServerUnreachableException("Registry.PlatformURL is not set");
            return PlayliveServer.Current.Handle(call);
        }
    }
}
