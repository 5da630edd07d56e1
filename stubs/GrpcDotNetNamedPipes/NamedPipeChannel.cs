// Stand-in for GrpcDotNetNamedPipes (not served by NuGet): the client side, unary and server-streaming calls.
using System.Net.Sockets;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    /// <summary>
    /// A CallInvoker that makes each call over its own connection to the Unix-domain socket at the
    /// pipe's path. A server that cannot be reached gives StatusCode.Unavailable.
    /// </summary>
    public class NamedPipeChannel : CallInvoker
    {
        private readonly string _pipeName;

        /// <param name="serverName">Always this computer, "."; the socket's path alone says where the server is.</param>
        public NamedPipeChannel(string serverName, string pipeName)
        {
            // serverName is ignored in this stub, while GrpcDotNetNamedPipes passes it on to the
            // pipe client, so on Windows another computer's pipe can be reached.
            _pipeName = pipeName;
        }

        private async Task<Stream> Open(string method, byte[] message, CancellationToken cancellationToken)
        {
            var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            try
            {
                await socket.ConnectAsync(new UnixDomainSocketEndPoint(_pipeName), cancellationToken);
            }
            catch (SocketException ex)
            {
                socket.Dispose();
                throw new RpcException(new Status(StatusCode.Unavailable, $"Нет связи с {_pipeName}: {ex.Message}", ex));
            }
            var stream = new NetworkStream(socket, ownsSocket: true);
            await Frames.Write(stream, Frames.Request, Frames.RequestPayload(method, message), cancellationToken);
            return stream;
        }

        /// <summary>
        /// The next message, or null once the server has sent an OK status; any other status throws.
        /// </summary>
        private static async Task<byte[]?> Next(Stream stream, CancellationToken cancellationToken)
        {
            var frame = await Frames.Read(stream, cancellationToken)
                ?? throw new RpcException(new Status(StatusCode.Unavailable, "Соединение закрыто сервером."));
            if (frame.Type == Frames.Message)
            {
                return frame.Payload;
            }
            var status = Frames.ParseStatus(frame.Payload);
            return status.StatusCode == StatusCode.OK ? null : throw new RpcException(status);
        }

        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method,
            string? host, CallOptions options, TRequest request)
        {
            async Task<TResponse> Call()
            {
                await using var stream = await Open(method.FullName, Frames.Serialize(method.RequestMarshaller, request), options.CancellationToken);
                var message = await Next(stream, options.CancellationToken)
                    ?? throw new RpcException(new Status(StatusCode.Internal, "Сервер не прислал ответ."));
                return Frames.Deserialize(method.ResponseMarshaller, message);
            }
            return new AsyncUnaryCall<TResponse>(Call(), Task.FromResult(new Metadata()), () => Status.DefaultSuccess, () => new Metadata(), () => { });
        }

        public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host,
            CallOptions options, TRequest request)
            => AsyncUnaryCall(method, host, options, request).ResponseAsync.GetAwaiter().GetResult();

        public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(
            Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request)
        {
            var reader = new Reader<TResponse>(Open(method.FullName, Frames.Serialize(method.RequestMarshaller, request), options.CancellationToken),
                message => Frames.Deserialize(method.ResponseMarshaller, message));
            return new AsyncServerStreamingCall<TResponse>(reader, Task.FromResult(new Metadata()), () => Status.DefaultSuccess,
                () => new Metadata(), reader.Dispose);
        }

        /// <summary>
        /// Client-streaming and duplex calls are refused in this stub, while GrpcDotNetNamedPipes
        /// supports both.
        /// </summary>
        public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(
            Method<TRequest, TResponse> method, string? host, CallOptions options)
            => throw new RpcException(new Status(StatusCode.Unimplemented, "Потоки клиента не поддерживаются."));

        public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(
            Method<TRequest, TResponse> method, string? host, CallOptions options)
            => throw new RpcException(new Status(StatusCode.Unimplemented, "Двунаправленные потоки не поддерживаются."));

        private class Reader<T>(Task<Stream> connection, Func<byte[], T> deserialize) : IAsyncStreamReader<T>, IDisposable
        {
            public T Current { get; private set; } = default!;

            public async Task<bool> MoveNext(CancellationToken cancellationToken)
            {
                var message = await Next(await connection, cancellationToken);
                if (message is null)
                {
                    return false;
                }
                Current = deserialize(message);
                return true;
            }

            public void Dispose()
            {
                if (connection.IsCompletedSuccessfully)
                {
                    connection.Result.Dispose();
                }
            }
        }
    }
}
