// Stand-in for GrpcDotNetNamedPipes (not served by NuGet): the framing both sides speak.
using System.Buffers;
using System.Buffers.Binary;
using System.Text;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    /// <summary>
    /// One call per connection. The client sends a Request frame (method name, message); the server
    /// answers with Message frames and ends with a Status frame.
    /// </summary>
    internal static class Frames
    {
        /// <summary>
        /// This layout of a type byte and a length prefix is the stub's own; GrpcDotNetNamedPipes
        /// exchanges protobuf transport messages, so this side cannot talk to a peer running the
        /// real package.
        /// </summary>
        public const byte Request = 1;
        public const byte Message = 2;
        public const byte Status = 3;

        public static async Task Write(Stream stream, byte type, byte[] payload, CancellationToken cancellationToken)
        {
            var header = new byte[5];
            header[0] = type;
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(1), payload.Length);
            await stream.WriteAsync(header, cancellationToken);
            await stream.WriteAsync(payload, cancellationToken);
            await stream.FlushAsync(cancellationToken);
        }

        /// <summary>
        /// Null when the other side has closed the connection.
        /// </summary>
        public static async Task<(byte Type, byte[] Payload)?> Read(Stream stream, CancellationToken cancellationToken)
        {
            var header = new byte[5];
            if (!await Fill(stream, header, cancellationToken))
            {
                return null;
            }
            var payload = new byte[BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(1))];
            return await Fill(stream, payload, cancellationToken) ? (header[0], payload) : null;
        }

        private static async Task<bool> Fill(Stream stream, byte[] buffer, CancellationToken cancellationToken)
        {
            var read = 0;
            while (read < buffer.Length)
            {
                var count = await stream.ReadAsync(buffer.AsMemory(read), cancellationToken);
                if (count == 0)
                {
                    return read == 0 && buffer.Length == 0;
                }
                read += count;
            }
            return true;
        }

        public static byte[] RequestPayload(string method, byte[] message)
            => [.. Pack(Encoding.UTF8.GetBytes(method)), .. message];

        public static (string Method, byte[] Message) ParseRequest(byte[] payload)
        {
            var length = BinaryPrimitives.ReadInt32BigEndian(payload);
            return (Encoding.UTF8.GetString(payload, 4, length), payload[(4 + length)..]);
        }

        /// <summary>
        /// Only the status code and detail are sent, and RequestPayload carries no headers; the
        /// real package also carries request headers and response trailers as metadata.
        /// </summary>
        public static byte[] StatusPayload(Status status)
            => [.. BitConverter.GetBytes((int)status.StatusCode), .. Encoding.UTF8.GetBytes(status.Detail ?? string.Empty)];

        public static Status ParseStatus(byte[] payload)
            => new((StatusCode)BitConverter.ToInt32(payload), Encoding.UTF8.GetString(payload, 4, payload.Length - 4));

        public static byte[] Serialize<T>(Marshaller<T> marshaller, T message)
        {
            var context = new Serialization();
            marshaller.ContextualSerializer(message, context);
            return context.Payload;
        }

        public static T Deserialize<T>(Marshaller<T> marshaller, byte[] payload)
            => marshaller.ContextualDeserializer(new Deserialization(payload));

        private class Serialization : SerializationContext
        {
            private readonly ArrayBufferWriter<byte> _writer = new();

            public byte[] Payload { get; private set; } = [];

            public override void Complete(byte[] payload) => Payload = payload;

            public override IBufferWriter<byte> GetBufferWriter() => _writer;

            public override void SetPayloadLength(int payloadLength)
            {
            }

            public override void Complete() => Payload = _writer.WrittenSpan.ToArray();
        }

        private class Deserialization(byte[] payload) : DeserializationContext
        {
            public override int PayloadLength => payload.Length;

            public override byte[] PayloadAsNewBuffer() => (byte[])payload.Clone();

            public override ReadOnlySequence<byte> PayloadAsReadOnlySequence() => new(payload);
        }

        private static byte[] Pack(byte[] data)
        {
            var result = new byte[4 + data.Length];
            BinaryPrimitives.WriteInt32BigEndian(result, data.Length);
            data.CopyTo(result, 4);
            return result;
        }
    }
}
