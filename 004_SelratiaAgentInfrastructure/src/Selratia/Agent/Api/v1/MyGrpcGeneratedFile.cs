using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace Selratia.Agent.Api.v1
{
    public static partial class AgentReflection
    {
        private static pbr::FileDescriptor descriptor;

        public static pbr::FileDescriptor Descriptor
        {
            get { return descriptor; }
        }

        /// <summary>
        /// Builds the file descriptor once, the first time any message here touches reflection. The
        /// dependency descriptors passed in must be for the same imports the serialized descriptor
        /// lists, in the same order.
        /// </summary>
        static AgentReflection()
        {
            byte[] descriptorData = global::System.Convert.FromBase64String(
                string.Concat(
                    "ChVQcm90b3MvdjEvYWdlbnQucHJvdG8SC0FnZW50QXBpLnYxGhtnb29nbGUv",
                    "cHJvdG9idWYvZW1wdHkucHJvdG8aH2dvb2dsZS9wcm90b2J1Zi90aW1lc3Rh",
                    "bXAucHJvdG8aHmdvb2dsZS9wcm90b2J1Zi93cmFwcGVycy5wcm90bxoVUHJv",
                    "dG9zL3YxL2VudW1zLnByb3RvIqUBCg9SZWdpc3RlclJlcXVlc3QSMAoNcGxh",
                    "dGZvcm1fdHlwZRgBIAEoDjIZLkFnZW50QXBpLnYxLlBsYXRmb3JtVHlwZRIv",
                    "CgxhcmNoaXRlY3R1cmUYAiABKA4yGS5BZ2VudEFwaS52MS5BcmNoaXRlY3R1",
                    "cmUSDAoEbmFtZRgDIAEoCRIMCgRmcWRuGAQgASgJEhMKC21hY19hZGRyZXNz",
                    "GAUgASgJIuABChtSZWdpc3Rlck9zRGVwbG95bWVudFJlcXVlc3QSMAoNcGxh",
                    "dGZvcm1fdHlwZRgBIAEoDjIZLkFnZW50QXBpLnYxLlBsYXRmb3JtVHlwZRIv",
                    "CgxhcmNoaXRlY3R1cmUYAiABKA4yGS5BZ2VudEFwaS52MS5BcmNoaXRlY3R1",
                    "cmUSDAoEbmFtZRgDIAEoCRIMCgRmcWRuGAQgASgJEhMKC21hY19hZGRyZXNz",
                    "GAUgASgJEhgKEG9zX2RlcGxveW1lbnRfaWQYBiABKAUSEwoLY29tcHV0ZXJf",
                    "aWQYByABKAUi5gEKHlJlZ2lzdGVyQWdlbnREZXBsb3ltZW50UmVxdWVzdBIw",
                    "Cg1wbGF0Zm9ybV90eXBlGAEgASgOMhkuQWdlbnRBcGkudjEuUGxhdGZvcm1U",
                    "eXBlEi8KDGFyY2hpdGVjdHVyZRgCIAEoDjIZLkFnZW50QXBpLnYxLkFyY2hp",
                    "dGVjdHVyZRIMCgRuYW1lGAMgASgJEgwKBGZxZG4YBCABKAkSEwoLbWFjX2Fk",
                    "ZHJlc3MYBSABKAkSGwoTYWdlbnRfZGVwbG95bWVudF9pZBgGIAEoBRITCgtj",
                    "b21wdXRlcl9pZBgHIAEoBSJGChBSZWdpc3RlclJlc3BvbnNlEhAKCGFnZW50",
                    "X2lkGAEgASgFEg4KBnNlY3JldBgCIAEoCRIQCghhY2NlcHRlZBgDIAEoCCJE",
                    "ChFSZXJlZ2lzdGVyUmVxdWVzdBIMCgRuYW1lGAEgASgJEgwKBGZxZG4YAiAB",
                    "KAkSEwoLbWFjX2FkZHJlc3MYAyABKAkiJgoSUmVyZWdpc3RlclJlc3BvbnNl",
                    "EhAKCGFjY2VwdGVkGAEgASgIIrQBChxBZ2VudERlcGxveW1lbnRSZXN1bHRS",
                    "ZXF1ZXN0EhsKE2FnZW50X2RlcGxveW1lbnRfaWQYASABKAUSLgoKaW52b2tl",
                    "ZF9vbhgCIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1lc3RhbXASMgoGc3Rh",
                    "dHVzGAMgASgOMiIuQWdlbnRBcGkudjEuQWdlbnREZXBsb3ltZW50U3RhdHVz",
                    "EhMKC3N0YXR1c19kZXNjGAQgASgJIpwBCiBVcGRhdGVDb25maWd1cmF0aW9u",
                    "U3RhdHVzUmVxdWVzdBI+ChRjb25maWd1cmF0aW9uX3N0YXR1cxgBIAEoDjIg",
                    "LkFnZW50QXBpLnYxLkNvbmZpZ3VyYXRpb25TdGF0dXMSOAoSY29uZmlndXJh",
                    "dGlvbl9kZXNjGAIgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVl",
                    "IkEKFEdldERwQmFzZVVybFJlc3BvbnNlEikKA3VybBgBIAEoCzIcLmdvb2ds",
                    "ZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZSIzChVHZXRTb3VyY2VMaXN0UmVzcG9u",
                    "c2USDAoEYm9keRgBIAEoCRIMCgRwYXRoGAIgASgJIlkKEUdldEdwZ0tleVJl",
                    "c3BvbnNlEhIKCnB1YmxpY19rZXkYASABKAkSDAoEbmFtZRgCIAEoCRITCgtm",
                    "aW5nZXJwcmludBgDIAEoCRINCgVlbWFpbBgEIAEoCSJGCh5HZXRSZW1vdGVD",
                    "b250cm9sQ29uZmlnUmVzcG9uc2USCwoDdXJsGAEgASgJEhcKD2RldmljZV9n",
                    "cm91cF9pZBgCIAEoCSraAQoVQWdlbnREZXBsb3ltZW50U3RhdHVzEicKI0FH",
                    "RU5UX0RFUExPWU1FTlRfU1RBVFVTX1VOU1BFQ0lGSUVEEAASJgoiQUdFTlRf",
                    "REVQTE9ZTUVOVF9TVEFUVVNfSU5QUk9HUkVTUxABEiMKH0FHRU5UX0RFUExP",
                    "WU1FTlRfU1RBVFVTX1NVQ0NFU1MQAhIhCh1BR0VOVF9ERVBMT1lNRU5UX1NU",
                    "QVRVU19FUlJPUhADEigKJEFHRU5UX0RFUExPWU1FTlRfU1RBVFVTX1JFR0lT",
                    "VFJBVElPThAEKqMBChNDb25maWd1cmF0aW9uU3RhdHVzEiQKIENPTkZJR1VS",
                    "QVRJT05fU1RBVFVTX1VOU1BFQ0lGSUVEEAASIwofQ09ORklHVVJBVElPTl9T",
                    "VEFUVVNfSU5QUk9HUkVTUxABEiAKHENPTkZJR1VSQVRJT05fU1RBVFVTX1NV",
                    "Q0NFU1MQAhIfChtDT05GSUdVUkFUSU9OX1NUQVRVU19GQUlMRUQQAzKEBwoM",
                    "QWdlbnRTZXJ2aWNlEkkKCFJlZ2lzdGVyEhwuQWdlbnRBcGkudjEuUmVnaXN0",
                    "ZXJSZXF1ZXN0Gh0uQWdlbnRBcGkudjEuUmVnaXN0ZXJSZXNwb25zZSIAEmEK",
                    "FFJlZ2lzdGVyT3NEZXBsb3ltZW50EiguQWdlbnRBcGkudjEuUmVnaXN0ZXJP",
                    "c0RlcGxveW1lbnRSZXF1ZXN0Gh0uQWdlbnRBcGkudjEuUmVnaXN0ZXJSZXNw",
                    "b25zZSIAEmcKF1JlZ2lzdGVyQWdlbnREZXBsb3ltZW50EisuQWdlbnRBcGku",
                    "djEuUmVnaXN0ZXJBZ2VudERlcGxveW1lbnRSZXF1ZXN0Gh0uQWdlbnRBcGku",
                    "djEuUmVnaXN0ZXJSZXNwb25zZSIAEk8KClJlcmVnaXN0ZXISHi5BZ2VudEFw",
                    "aS52MS5SZXJlZ2lzdGVyUmVxdWVzdBofLkFnZW50QXBpLnYxLlJlcmVnaXN0",
                    "ZXJSZXNwb25zZSIAEmIKG0hhbmRsZUFnZW50RGVwbG95bWVudFJlc3VsdBIp",
                    "LkFnZW50QXBpLnYxLkFnZW50RGVwbG95bWVudFJlc3VsdFJlcXVlc3QaFi5n",
                    "b29nbGUucHJvdG9idWYuRW1wdHkiABJkChlVcGRhdGVDb25maWd1cmF0aW9u",
                    "U3RhdHVzEi0uQWdlbnRBcGkudjEuVXBkYXRlQ29uZmlndXJhdGlvblN0YXR1",
                    "c1JlcXVlc3QaFi5nb29nbGUucHJvdG9idWYuRW1wdHkiABJLCgxHZXREcEJh",
                    "c2VVcmwSFi5nb29nbGUucHJvdG9idWYuRW1wdHkaIS5BZ2VudEFwaS52MS5H",
                    "ZXREcEJhc2VVcmxSZXNwb25zZSIAEk0KDUdldFNvdXJjZUxpc3QSFi5nb29n",
                    "bGUucHJvdG9idWYuRW1wdHkaIi5BZ2VudEFwaS52MS5HZXRTb3VyY2VMaXN0",
                    "UmVzcG9uc2UiABJFCglHZXRHcGdLZXkSFi5nb29nbGUucHJvdG9idWYuRW1w",
                    "dHkaHi5BZ2VudEFwaS52MS5HZXRHcGdLZXlSZXNwb25zZSIAEl8KFkdldFJl",
                    "bW90ZUNvbnRyb2xDb25maWcSFi5nb29nbGUucHJvdG9idWYuRW1wdHkaKy5B",
                    "Z2VudEFwaS52MS5HZXRSZW1vdGVDb250cm9sQ29uZmlnUmVzcG9uc2UiAEIX",
                    "qgIUQ29saWJyaS5BZ2VudC5BcGkudjFiBnByb3RvMw=="));
            descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
                new pbr::FileDescriptor[]
                {
                    global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor,
                    global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor,
                    global::Google.Protobuf.WellKnownTypes.WrappersReflection.Descriptor,
                    global::Selratia.Agent.Api.v1.EnumsReflection.Descriptor,
                },
                new pbr::GeneratedClrTypeInfo(
                    new[] { typeof(global::Selratia.Agent.Api.v1.AgentDeploymentStatus), typeof(global::Selratia.Agent.Api.v1.ConfigurationStatus) },
                    null,
                    new pbr::GeneratedClrTypeInfo[]
                    {
                        new pbr::GeneratedClrTypeInfo(typeof(global::Selratia.Agent.Api.v1.RegisterRequest), global::Selratia.Agent.Api.v1.RegisterRequest.Parser, new[] { "PlatformType", "Architecture", "Name", "Fqdn", "MacAddress" }, null, null, null, null),
                        new pbr::GeneratedClrTypeInfo(typeof(global::Selratia.Agent.Api.v1.RegisterOsDeploymentRequest), global::Selratia.Agent.Api.v1.RegisterOsDeploymentRequest.Parser, new[] { "PlatformType", "Architecture", "Name", "Fqdn", "MacAddress", "OsDeploymentId", "ComputerId" }, null, null, null, null),
                        new pbr::GeneratedClrTypeInfo(typeof(global::Selratia.Agent.Api.v1.RegisterAgentDeploymentRequest), global::Selratia.Agent.Api.v1.RegisterAgentDeploymentRequest.Parser, new[] { "PlatformType", "Architecture", "Name", "Fqdn", "MacAddress", "AgentDeploymentId", "ComputerId" }, null, null, null, null),
                        new pbr::GeneratedClrTypeInfo(typeof(global::Selratia.Agent.Api.v1.RegisterResponse), global::Selratia.Agent.Api.v1.RegisterResponse.Parser, new[] { "AgentId", "Secret", "Accepted" }, null, null, null, null),
                        new pbr::GeneratedClrTypeInfo(typeof(global::Selratia.Agent.Api.v1.ReregisterRequest), global::Selratia.Agent.Api.v1.ReregisterRequest.Parser, new[] { "Name", "Fqdn", "MacAddress" }, null, null, null, null),
                        new pbr::GeneratedClrTypeInfo(typeof(global::Selratia.Agent.Api.v1.ReregisterResponse), global::Selratia.Agent.Api.v1.ReregisterResponse.Parser, new[] { "Accepted" }, null, null, null, null),
                        new pbr::GeneratedClrTypeInfo(typeof(global::Selratia.Agent.Api.v1.AgentDeploymentResultRequest), global::Selratia.Agent.Api.v1.AgentDeploymentResultRequest.Parser, new[] { "AgentDeploymentId", "InvokedOn", "Status", "StatusDesc" }, null, null, null, null),
                        new pbr::GeneratedClrTypeInfo(typeof(global::Selratia.Agent.Api.v1.UpdateConfigurationStatusRequest), global::Selratia.Agent.Api.v1.UpdateConfigurationStatusRequest.Parser, new[] { "ConfigurationStatus", "ConfigurationDesc" }, null, null, null, null),
                        new pbr::GeneratedClrTypeInfo(typeof(global::Selratia.Agent.Api.v1.GetDpBaseUrlResponse), global::Selratia.Agent.Api.v1.GetDpBaseUrlResponse.Parser, new[] { "Url" }, null, null, null, null),
                        new pbr::GeneratedClrTypeInfo(typeof(global::Selratia.Agent.Api.v1.GetSourceListResponse), global::Selratia.Agent.Api.v1.GetSourceListResponse.Parser, new[] { "Body", "Path" }, null, null, null, null),
                        new pbr::GeneratedClrTypeInfo(typeof(global::Selratia.Agent.Api.v1.GetGpgKeyResponse), global::Selratia.Agent.Api.v1.GetGpgKeyResponse.Parser, new[] { "PublicKey", "Name", "Fingerprint", "Email" }, null, null, null, null),
                        new pbr::GeneratedClrTypeInfo(typeof(global::Selratia.Agent.Api.v1.GetRemoteControlConfigResponse), global::Selratia.Agent.Api.v1.GetRemoteControlConfigResponse.Parser, new[] { "Url", "DeviceGroupId" }, null, null, null, null),
                    }));
        }
    }

    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed partial class RegisterRequest : pb::IMessage<RegisterRequest>, pb::IBufferMessage
    {
        /// <summary>
        /// A single shared parser. Each parse creates a new message through this factory.
        /// </summary>
        private static readonly pb::MessageParser<RegisterRequest> _parser = new pb::MessageParser<RegisterRequest>(() => new RegisterRequest());
        /// <summary>
        /// Stays null until an unrecognized field is read or merged in. The writing, sizing and
        /// hashing code checks for null before using it.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;

        public const int PlatformTypeFieldNumber = 1;
        public const int ArchitectureFieldNumber = 2;
        public const int NameFieldNumber = 3;
        public const int FqdnFieldNumber = 4;
        public const int MacAddressFieldNumber = 5;

        /// <summary>
        /// Defaults match the proto3 zero values, which are never written on the wire.
        /// </summary>
        private global::Selratia.Agent.Api.v1.PlatformType platformType_ = global::Selratia.Agent.Api.v1.PlatformType.Unspecified;
        private global::Selratia.Agent.Api.v1.Architecture architecture_ = global::Selratia.Agent.Api.v1.Architecture.Unspecified;
        private string name_ = "";
        private string fqdn_ = "";
        private string macAddress_ = "";

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<RegisterRequest> Parser
        {
            get { return _parser; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor
        {
            // This index is this message's position in the descriptor's message list. It must
            // match the order of the GeneratedClrTypeInfo array in AgentReflection.
            get { return global::Selratia.Agent.Api.v1.AgentReflection.Descriptor.MessageTypes[0]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public RegisterRequest()
        {
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public RegisterRequest(RegisterRequest other) : this()
        {
            platformType_ = other.platformType_;
            architecture_ = other.architecture_;
            name_ = other.name_;
            fqdn_ = other.fqdn_;
            macAddress_ = other.macAddress_;
            // The unknown fields are cloned, so the copy and the original do not share a mutable
            // set. Strings and enums are immutable and can be copied by reference.
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public RegisterRequest Clone()
        {
            return new RegisterRequest(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public global::Selratia.Agent.Api.v1.PlatformType PlatformType
        {
            get { return platformType_; }
            set { platformType_ = value; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public global::Selratia.Agent.Api.v1.Architecture Architecture
        {
            get { return architecture_; }
            set { architecture_ = value; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Name
        {
            get { return name_; }
            // Null is rejected here, so the string fields are never null. Code elsewhere relies on
            // that when it calls Length without checking.
            set { name_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Fqdn
        {
            get { return fqdn_; }
            set { fqdn_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string MacAddress
        {
            get { return macAddress_; }
            set { macAddress_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as RegisterRequest);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(RegisterRequest other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (PlatformType != other.PlatformType) return false;
            if (Architecture != other.Architecture) return false;
            if (Name != other.Name) return false;
            if (Fqdn != other.Fqdn) return false;
            if (MacAddress != other.MacAddress) return false;
            // Unknown fields take part in equality, so two messages with the same known values can
            // still compare unequal.
            return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            // A field at its default adds nothing to the hash. This agrees with Equals, where
            // defaults compare equal either way.
            if (PlatformType != global::Selratia.Agent.Api.v1.PlatformType.Unspecified) hash ^= PlatformType.GetHashCode();
            if (Architecture != global::Selratia.Agent.Api.v1.Architecture.Unspecified) hash ^= Architecture.GetHashCode();
            if (Name.Length != 0) hash ^= Name.GetHashCode();
            if (Fqdn.Length != 0) hash ^= Fqdn.GetHashCode();
            if (MacAddress.Length != 0) hash ^= MacAddress.GetHashCode();
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString()
        {
            // Produces JSON-style text for debugging. This is also what the DebuggerDisplay
            // attribute shows.
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output)
        {
            // Delegates to InternalWriteTo through the buffer-based path.
            output.WriteRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
        {
            // Proto3 rules: a field equal to its default (Unspecified or an empty string) is not
            // written at all. A receiver therefore cannot tell an unset field from one that was
            // set to the default.
            if (PlatformType != global::Selratia.Agent.Api.v1.PlatformType.Unspecified)
            {
                // Tag 8 is field 1 with wire type 0 (varint): (1 << 3) | 0 = 8. Changing the field
                // number without changing this tag makes the reader below file the value as
                // unknown.
                output.WriteRawTag(8);
                output.WriteEnum((int)PlatformType);
            }
            if (Architecture != global::Selratia.Agent.Api.v1.Architecture.Unspecified)
            {
                output.WriteRawTag(16);
                output.WriteEnum((int)Architecture);
            }
            if (Name.Length != 0)
            {
                // Tag 26 is field 3 with wire type 2 (length-delimited): (3 << 3) | 2 = 26. Fields
                // 4 and 5 follow the same rule, giving 34 and 42.
                output.WriteRawTag(26);
                output.WriteString(Name);
            }
            if (Fqdn.Length != 0)
            {
                output.WriteRawTag(34);
                output.WriteString(Fqdn);
            }
            if (MacAddress.Length != 0)
            {
                output.WriteRawTag(42);
                output.WriteString(MacAddress);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            // This must add up exactly the bytes that InternalWriteTo emits, since callers size
            // buffers from it. Any change to the write path has to be mirrored here.
            int size = 0;
            if (PlatformType != global::Selratia.Agent.Api.v1.PlatformType.Unspecified)
            {
                // The single byte added here is the tag. It holds only while field numbers stay at
                // 15 or below, because a larger number needs a tag of more than one byte. For
                // example, an enum value of 3 costs 1 + 1 = 2 bytes.
                size += 1 + pb::CodedOutputStream.ComputeEnumSize((int)PlatformType);
            }
            if (Architecture != global::Selratia.Agent.Api.v1.Architecture.Unspecified)
            {
                size += 1 + pb::CodedOutputStream.ComputeEnumSize((int)Architecture);
            }
            if (Name.Length != 0)
            {
                // ComputeStringSize counts the UTF-8 length prefix plus the bytes themselves. A
                // 17-character ASCII MAC string costs 1 + 1 + 17 = 19 bytes.
                size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
            }
            if (Fqdn.Length != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeStringSize(Fqdn);
            }
            if (MacAddress.Length != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeStringSize(MacAddress);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(RegisterRequest other)
        {
            // Merging from null does nothing and does not throw.
            if (other == null)
            {
                return;
            }
            // Merge copies only values that differ from their defaults. For that reason a merge
            // can never reset a field back to Unspecified or to an empty string.
            if (other.PlatformType != global::Selratia.Agent.Api.v1.PlatformType.Unspecified)
            {
                PlatformType = other.PlatformType;
            }
            if (other.Architecture != global::Selratia.Agent.Api.v1.Architecture.Unspecified)
            {
                Architecture = other.Architecture;
            }
            if (other.Name.Length != 0)
            {
                Name = other.Name;
            }
            if (other.Fqdn.Length != 0)
            {
                Fqdn = other.Fqdn;
            }
            if (other.MacAddress.Length != 0)
            {
                MacAddress = other.MacAddress;
            }
            // Unknown fields from both messages are combined rather than replaced.
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input)
        {
            // Delegates to InternalMergeFrom. Fields that are already set are overwritten by
            // values read from the input, not cleared first.
            input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
        {
            uint tag;
            // A tag of zero means the end of this message's input, so the loop ends there.
            while ((tag = input.ReadTag()) != 0)
            {
                // Wire type 4 marks an end-group tag, so the loop stops there and leaves the rest
                // of the input to the enclosing reader.
                if ((tag & 7) == 4)
                {
                    return;
                }
                switch (tag)
                {
                    // Tags with no matching case, including fields added later by the server, are
                    // kept in the unknown field set. They are written back out unchanged on
                    // serialization.
                    default:
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 8:
                        // The value is cast without a range check. A number outside the known
                        // PlatformType members stays in the property as it is.
                        PlatformType = (global::Selratia.Agent.Api.v1.PlatformType)input.ReadEnum();
                        break;
                    case 16:
                        Architecture = (global::Selratia.Agent.Api.v1.Architecture)input.ReadEnum();
                        break;
                    case 26:
                        Name = input.ReadString();
                        break;
                    case 34:
                        Fqdn = input.ReadString();
                        break;
                    case 42:
                        MacAddress = input.ReadString();
                        break;
                }
            }
        }
    }
}
