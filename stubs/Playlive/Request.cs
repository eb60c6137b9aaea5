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
    /// A prepared call. Send() runs it when stepped the second time, so that yielded in a coroutine it
    /// answers on the next frame, as a network call does; it can also be stepped by hand.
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
            yield return null;
            Execute();
            yield break;
        }

        void Execute()
        {
            Result = default(T);
            Error = null;
            IsSuccessful = false;
            try
            {
                IRequestHandlerFactory factory = external ? Registry.ExternalRequestHandlerFactory : Registry.PlayliveRequestHandlerFactory;
                if (factory == null)
                    throw new ServerUnreachableException("No request handler factory is configured");
                Result = factory.CreateHandler().Handle(call);
                IsSuccessful = true;
            }
            catch (Exception ex)
            {
                Error = ex;
            }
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
