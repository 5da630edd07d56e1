// Stand-in for GrpcDotNetNamedPipes (not served by NuGet): the server side, unary and server-streaming calls.
using System.Net.Sockets;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    /// <summary>
    /// Serves the bound services on a Unix-domain socket at the pipe's path, which any local user
    /// may open.
    /// </summary>
    public class NamedPipeServer(string pipeName)
    {
        private delegate Task Handler(Stream stream, byte[] request, CancellationToken cancellationToken);

        private readonly Dictionary<string, Handler> _handlers = new();
        private readonly CancellationTokenSource _stop = new();
        private Socket? _listener;

        public ServiceBinderBase ServiceBinder => new Binder(this);

        public void Start()
        {
            File.Delete(pipeName);
            _listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            _listener.Bind(new UnixDomainSocketEndPoint(pipeName));
            File.SetUnixFileMode(pipeName, (UnixFileMode)0b110_110_110);
            _listener.Listen();
            _ = Accept();
        }

        public void Kill()
        {
            _stop.Cancel();
            _listener?.Dispose();
            File.Delete(pipeName);
        }

        private async Task Accept()
        {
            while (!_stop.IsCancellationRequested)
            {
                Socket socket;
                try
                {
                    socket = await _listener!.AcceptAsync(_stop.Token);
                }
                catch (Exception) when (_stop.IsCancellationRequested)
                {
                    return;
                }
                _ = Serve(new NetworkStream(socket, ownsSocket: true));
            }
        }

        private async Task Serve(NetworkStream stream)
        {
            await using var connection = stream;
            var call = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token);
            Status status;
            try
            {
                var frame = await Frames.Read(stream, call.Token);
                if (frame is null)
                {
                    return;
                }
                var (method, message) = Frames.ParseRequest(frame.Value.Payload);
                if (!_handlers.TryGetValue(method, out var handler))
                {
                    throw new RpcException(new Status(StatusCode.Unimplemented, $"Метод {method} не найден."));
                }
                // The client sends nothing more: the end of its stream means it has gone.
                _ = stream.ReadAsync(new byte[1], call.Token).AsTask().ContinueWith(_ => call.Cancel(), TaskScheduler.Default);
                await handler(stream, message, call.Token);
                status = Status.DefaultSuccess;
            }
            catch (RpcException ex)
            {
                status = ex.Status;
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                status = new Status(StatusCode.Unknown, ex.Message);
            }
            try
            {
                await Frames.Write(stream, Frames.Status, Frames.StatusPayload(status), CancellationToken.None);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Only unary and server-streaming methods are bound in this stub. The other AddMethod
        /// overloads keep ServiceBinderBase's default, which throws, while GrpcDotNetNamedPipes
        /// binds all four kinds.
        /// </summary>
        private class Binder(NamedPipeServer server) : ServiceBinderBase
        {
            public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, UnaryServerMethod<TRequest, TResponse>? handler)
                => server._handlers[method.FullName] = async (stream, request, cancellationToken) =>
                {
                    var response = await handler!(Frames.Deserialize(method.RequestMarshaller, request), new CallContext(method.FullName, cancellationToken));
                    await Frames.Write(stream, Frames.Message, Frames.Serialize(method.ResponseMarshaller, response), cancellationToken);
                };

            public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ServerStreamingServerMethod<TRequest, TResponse>? handler)
                => server._handlers[method.FullName] = (stream, request, cancellationToken) =>
                    handler!(Frames.Deserialize(method.RequestMarshaller, request), new Writer<TResponse>(stream, message => Frames.Serialize(method.ResponseMarshaller, message), cancellationToken),
                        new CallContext(method.FullName, cancellationToken));
        }

        private class Writer<T>(Stream stream, Func<T, byte[]> serialize, CancellationToken cancellationToken) : IServerStreamWriter<T>
        {
            public WriteOptions? WriteOptions { get; set; }

            public Task WriteAsync(T message) => Frames.Write(stream, Frames.Message, serialize(message), cancellationToken);
        }

        private class CallContext(string method, CancellationToken cancellationToken) : ServerCallContext
        {
            protected override string MethodCore => method;
            protected override string HostCore => "localhost";
            protected override string PeerCore => "unix:" + method;
            protected override DateTime DeadlineCore => DateTime.MaxValue;
            /// <summary>
            /// Request headers are always empty, since this stub's frames carry no metadata.
            /// GrpcDotNetNamedPipes passes the client's headers through.
            /// </summary>
            protected override Metadata RequestHeadersCore { get; } = new();
            protected override CancellationToken CancellationTokenCore => cancellationToken;
            protected override Metadata ResponseTrailersCore { get; } = new();
            protected override Status StatusCore { get; set; }
            protected override WriteOptions? WriteOptionsCore { get; set; }
            protected override AuthContext AuthContextCore => new(null, new Dictionary<string, List<AuthProperty>>());

            protected override ContextPropagationToken CreatePropagationTokenCore(ContextPropagationOptions? options)
                => throw new NotSupportedException();

            protected override Task WriteResponseHeadersAsyncCore(Metadata responseHeaders) => Task.CompletedTask;
        }
    }
}
