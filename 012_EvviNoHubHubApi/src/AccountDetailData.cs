/*
 * Defines a protocol buffer message that carries three optional submessages: user data, device
 * detail data and a nested support record of two strings, plus any fields on the wire that this
 * type does not recognise. Writing goes through WriteTo, which calls InternalWriteTo to emit each
 * present field with its wire tag. CalculateSize must report exactly that byte count. Parsing goes
 * through Parser or MergeFrom(CodedInputStream), which loop over tags in InternalMergeFrom, fill
 * the known fields and keep the rest in _unknownFields. Null submessages and empty strings mean
 * "not set" throughout writing, sizing, hashing and merging, and equality covers both known and
 * unknown fields.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;
using pb = global::Google.Protobuf;

namespace EvviNo.Hub.HubApi
{
    /// <summary>
    ///  AccountDetailData has all information about the current user and their
    ///  associated device.
    ///  It also has support information from the server.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class AccountDetailData : pb::IMessage<AccountDetailData>
        , pb::IBufferMessage
    {
        /// <summary>
        /// There is one parser for the whole type. Its factory makes a new empty message for each
        /// parse, and InternalMergeFrom then fills that message.
        /// </summary>
        private static readonly pb::MessageParser<AccountDetailData> _parser = new pb::MessageParser<AccountDetailData>(() => new AccountDetailData());
        /// <summary>
        /// Holds fields read from the wire whose tags this type does not handle, and stays null
        /// until one arrives. It is kept so that parsing and then writing the message again does
        /// not drop them. It is also part of equality, hashing and size.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<AccountDetailData> Parser { get { return _parser; } }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::Reflection.MessageDescriptor Descriptor
        {
            // Index 3 picks this message from the payload file descriptor's message list. It must
            // match the position of this message among the file's message types, or reflection and
            // JSON formatting will describe the wrong type.
            get { return global::EvviNo.Hub.HubApi.HubClientApiPayloadsReflection.Descriptor.MessageTypes[3]; }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        pb::Reflection.MessageDescriptor pb::IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public AccountDetailData()
        {
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public AccountDetailData(AccountDetailData other) : this()
        {
            // Each present submessage is replaced by the result of its own Clone rather than
            // shared, so later changes to a submessage of the copy do not reach the source through
            // this reference. Null stays null.
            userData_ = other.userData_ != null ? other.userData_.Clone() : null;
            deviceDetailData_ = other.deviceDetailData_ != null ? other.deviceDetailData_.Clone() : null;
            supportData_ = other.supportData_ != null ? other.supportData_.Clone() : null;
            // Unknown fields are cloned too, so the copy writes the same bytes as the source.
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public AccountDetailData Clone()
        {
            return new AccountDetailData(this);
        }

        /// <summary>Field number for the "user_data" field.</summary>
        public const int UserDataFieldNumber = 1;
        /// <summary>
        /// Null means the field is absent. It is then skipped when writing, sizing, hashing and
        /// merging.
        /// </summary>
        private global::EvviNo.Hub.HubApi.UserData userData_;
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public global::EvviNo.Hub.HubApi.UserData UserData
        {
            get { return userData_; }
            set
            {
                // There is no null check here, unlike the string setters in SupportData, so
                // assigning null clears the field.
                userData_ = value;
            }
        }

        /// <summary>Field number for the "device_detail_data" field.</summary>
        public const int DeviceDetailDataFieldNumber = 2;
        private global::EvviNo.Hub.HubApi.DeviceDetailData deviceDetailData_;
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public global::EvviNo.Hub.HubApi.DeviceDetailData DeviceDetailData
        {
            get { return deviceDetailData_; }
            set
            {
                deviceDetailData_ = value;
            }
        }

        /// <summary>Field number for the "support_data" field.</summary>
        public const int SupportDataFieldNumber = 3;
        private global::EvviNo.Hub.HubApi.AccountDetailData.Types.SupportData supportData_;
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public global::EvviNo.Hub.HubApi.AccountDetailData.Types.SupportData SupportData
        {
            get { return supportData_; }
            set
            {
                supportData_ = value;
            }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            // The as-cast gives null for any other type, and the typed overload treats null as
            // unequal.
            return Equals(other as AccountDetailData);
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(AccountDetailData other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            // object.Equals handles null on either side. Two absent fields count as equal, one
            // absent and one present do not, and otherwise the submessage's own Equals decides.
            if (!object.Equals(UserData, other.UserData)) return false;
            if (!object.Equals(DeviceDetailData, other.DeviceDetailData)) return false;
            if (!object.Equals(SupportData, other.SupportData)) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            // Starts at 1 and XORs in the hash of each present field. Absent fields add nothing,
            // so a message with no fields and no unknown fields hashes to 1, the same as any other
            // empty message.
            int hash = 1;
            if (userData_ != null) hash ^= UserData.GetHashCode();
            if (deviceDetailData_ != null) hash ^= DeviceDetailData.GetHashCode();
            if (supportData_ != null) hash ^= SupportData.GetHashCode();
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString()
        {
            // Renders the message as JSON for diagnostics. The DebuggerDisplay attribute on the
            // class shows this text in the debugger.
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output)
        {
            // WriteRawMessage calls back into InternalWriteTo below, so all field encoding lives
            // there.
            output.WriteRawMessage(this);
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
        {
            // Fields are written in field-number order. Each tag is (field number << 3) | 2, where
            // 2 is the length-delimited wire type, so field 1 gives 10, field 2 gives 18 and field
            // 3 gives 26. WriteMessage writes the submessage's length prefix and then its body.
            if (userData_ != null)
            {
                output.WriteRawTag(10);
                output.WriteMessage(UserData);
            }
            if (deviceDetailData_ != null)
            {
                output.WriteRawTag(18);
                output.WriteMessage(DeviceDetailData);
            }
            if (supportData_ != null)
            {
                output.WriteRawTag(26);
                output.WriteMessage(SupportData);
            }
            if (_unknownFields != null)
            {
                // Unknown fields are written last, after all known ones.
                _unknownFields.WriteTo(ref output);
            }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            // Must match exactly what InternalWriteTo emits. Each present field costs one tag
            // byte, since tags below 128 fit in one varint byte, plus ComputeMessageSize, which
            // covers the length prefix and the body. For example, a UserData body of 5 bytes adds
            // 1 + 1 + 5 = 7.
            var size = 0;
            if (userData_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(UserData);
            }
            if (deviceDetailData_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(DeviceDetailData);
            }
            if (supportData_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(SupportData);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(AccountDetailData other)
        {
            // A null source does nothing rather than throwing.
            if (other == null)
            {
                return;
            }
            // A present source submessage is merged into ours, so fields already set here survive
            // unless the source sets them too. An absent source submessage leaves ours untouched.
            if (other.userData_ != null)
            {
                if (userData_ == null)
                {
                    // Ours is absent, so an empty instance is created first to merge into. The
                    // source object itself is never stored here.
                    UserData = new global::EvviNo.Hub.HubApi.UserData();
                }
                UserData.MergeFrom(other.UserData);
            }
            if (other.deviceDetailData_ != null)
            {
                if (deviceDetailData_ == null)
                {
                    DeviceDetailData = new global::EvviNo.Hub.HubApi.DeviceDetailData();
                }
                DeviceDetailData.MergeFrom(other.DeviceDetailData);
            }
            if (other.supportData_ != null)
            {
                if (supportData_ == null)
                {
                    SupportData = new global::EvviNo.Hub.HubApi.AccountDetailData.Types.SupportData();
                }
                SupportData.MergeFrom(other.SupportData);
            }
            // Unknown fields from both messages are combined rather than the source's replacing
            // ours.
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input)
        {
            // ReadRawMessage drives InternalMergeFrom. Values already set on this instance are
            // kept and merged with what is read, not reset first.
            input.ReadRawMessage(this);
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
        {
            uint tag;
            // ReadTag returns 0 at the end of the input, which ends the loop.
            while ((tag = input.ReadTag()) != 0)
            {
                // The low three bits of a tag are the wire type, and 4 is end-group. It closes an
                // enclosing group, so parsing of this message stops here.
                if ((tag & 7) == 4)
                {
                    // Abort on any end group tag.
                    return;
                }
                switch (tag)
                {
                    default:
                        // Any tag not listed below lands here and is kept rather than rejected.
                        // That includes a known field number that arrives with a different wire
                        // type.
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 10:
                        {
                            // When the same field appears again on the wire, it is merged into the
                            // existing submessage instead of replacing it.
                            if (userData_ == null)
                            {
                                UserData = new global::EvviNo.Hub.HubApi.UserData();
                            }
                            input.ReadMessage(UserData);
                            break;
                        }
                    case 18:
                        {
                            if (deviceDetailData_ == null)
                            {
                                DeviceDetailData = new global::EvviNo.Hub.HubApi.DeviceDetailData();
                            }
                            input.ReadMessage(DeviceDetailData);
                            break;
                        }
                    case 26:
                        {
                            if (supportData_ == null)
                            {
                                SupportData = new global::EvviNo.Hub.HubApi.AccountDetailData.Types.SupportData();
                            }
                            input.ReadMessage(SupportData);
                            break;
                        }
                }
            }
        }

        #region Nested types
        /// <summary>Container for nested types declared in the AccountDetailData message type.</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static class Types
        {
            /// <summary>
            /// Subset of Server supplied support info that should be displayed to the user
            /// </summary>
            [DebuggerDisplay("{ToString(),nq}")]
            public sealed class SupportData : pb::IMessage<SupportData>
                , pb::IBufferMessage
            {
                /// <summary>
                /// Follows the same pattern as the outer message: one shared parser whose factory
                /// makes a new instance for each parse.
                /// </summary>
                private static readonly pb::MessageParser<SupportData> _parser = new pb::MessageParser<SupportData>(() => new SupportData());
                private pb::UnknownFieldSet _unknownFields;

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                public static pb::MessageParser<SupportData> Parser { get { return _parser; } }

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                public static pb::Reflection.MessageDescriptor Descriptor
                {
                    // SupportData is the first type nested in AccountDetailData's descriptor,
                    // hence index 0.
                    get { return global::EvviNo.Hub.HubApi.AccountDetailData.Descriptor.NestedTypes[0]; }
                }

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                pb::Reflection.MessageDescriptor pb::IMessage.Descriptor
                {
                    get { return Descriptor; }
                }

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                public SupportData()
                {
                }

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                public SupportData(SupportData other) : this()
                {
                    // Strings are immutable, so sharing the reference gives an independent copy.
                    supportPhone_ = other.supportPhone_;
                    supportEmail_ = other.supportEmail_;
                    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
                }

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                public SupportData Clone()
                {
                    return new SupportData(this);
                }

                /// <summary>Field number for the "support_phone" field.</summary>
                public const int SupportPhoneFieldNumber = 1;
                /// <summary>
                /// Defaults to the empty string and is never null. Empty means "not set", so it is
                /// skipped in writing, hashing, sizing and merging.
                /// </summary>
                private string supportPhone_ = "";
                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                public string SupportPhone
                {
                    get { return supportPhone_; }
                    set
                    {
                        // CheckNotNull throws on null. That keeps the non-null rule that the
                        // Length checks elsewhere rely on.
                        supportPhone_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
                    }
                }

                /// <summary>Field number for the "support_email" field.</summary>
                public const int SupportEmailFieldNumber = 2;
                /// <summary>
                /// Follows the same empty-means-unset rule as supportPhone_.
                /// </summary>
                private string supportEmail_ = "";
                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                public string SupportEmail
                {
                    get { return supportEmail_; }
                    set
                    {
                        // Null is rejected here for the same reason as in SupportPhone.
                        supportEmail_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
                    }
                }

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                public override bool Equals(object other)
                {
                    return Equals(other as SupportData);
                }

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                public bool Equals(SupportData other)
                {
                    if (ReferenceEquals(other, null))
                    {
                        return false;
                    }
                    if (ReferenceEquals(other, this))
                    {
                        return true;
                    }
                    // Uses ordinal string equality. An empty string and a field never set cannot
                    // be told apart.
                    if (SupportPhone != other.SupportPhone) return false;
                    if (SupportEmail != other.SupportEmail) return false;
                    return Equals(_unknownFields, other._unknownFields);
                }

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                public override int GetHashCode()
                {
                    int hash = 1;
                    // Empty strings are skipped, so an unset SupportData hashes to 1, like the
                    // outer type.
                    if (SupportPhone.Length != 0) hash ^= SupportPhone.GetHashCode();
                    if (SupportEmail.Length != 0) hash ^= SupportEmail.GetHashCode();
                    if (_unknownFields != null)
                    {
                        hash ^= _unknownFields.GetHashCode();
                    }
                    return hash;
                }

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                public override string ToString()
                {
                    return pb::JsonFormatter.ToDiagnosticString(this);
                }

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                public void WriteTo(pb::CodedOutputStream output)
                {
                    output.WriteRawMessage(this);
                }

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
                {
                    // An empty string is not written at all. Tag 10 is field 1 with wire type 2,
                    // and tag 18 is field 2.
                    if (SupportPhone.Length != 0)
                    {
                        output.WriteRawTag(10);
                        output.WriteString(SupportPhone);
                    }
                    if (SupportEmail.Length != 0)
                    {
                        output.WriteRawTag(18);
                        output.WriteString(SupportEmail);
                    }
                    if (_unknownFields != null)
                    {
                        _unknownFields.WriteTo(ref output);
                    }
                }

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                public int CalculateSize()
                {
                    var size = 0;
                    // Each non-empty string costs one tag byte plus ComputeStringSize, which
                    // counts its UTF-8 bytes and a varint length prefix. For example, "abc" adds 1
                    // + 1 + 3 = 5.
                    if (SupportPhone.Length != 0)
                    {
                        size += 1 + pb::CodedOutputStream.ComputeStringSize(SupportPhone);
                    }
                    if (SupportEmail.Length != 0)
                    {
                        size += 1 + pb::CodedOutputStream.ComputeStringSize(SupportEmail);
                    }
                    if (_unknownFields != null)
                    {
                        size += _unknownFields.CalculateSize();
                    }
                    return size;
                }

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                public void MergeFrom(SupportData other)
                {
                    if (other == null)
                    {
                        return;
                    }
                    // Only non-empty source values overwrite ours, so merging cannot clear a
                    // string that is already set.
                    if (other.SupportPhone.Length != 0)
                    {
                        SupportPhone = other.SupportPhone;
                    }
                    if (other.SupportEmail.Length != 0)
                    {
                        SupportEmail = other.SupportEmail;
                    }
                    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
                }

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                public void MergeFrom(pb::CodedInputStream input)
                {
                    // Parses into this instance through InternalMergeFrom below, keeping values
                    // already set unless the input overwrites them.
                    input.ReadRawMessage(this);
                }

                [DebuggerNonUserCode]
                [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
                void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
                {
                    uint tag;
                    while ((tag = input.ReadTag()) != 0)
                    {
                        // Stops on an end-group wire type, as in the outer message.
                        if ((tag & 7) == 4)
                        {
                            // Abort on any end group tag.
                            return;
                        }
                        switch (tag)
                        {
                            default:
                                // Unknown or mismatched tags are kept for round-tripping rather
                                // than treated as errors.
                                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                                break;
                            case 10:
                                {
                                    // A later occurrence of the same string field overwrites an
                                    // earlier one, so the last value on the wire wins.
                                    SupportPhone = input.ReadString();
                                    break;
                                }
                            case 18:
                                {
                                    SupportEmail = input.ReadString();
                                    break;
                                }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
