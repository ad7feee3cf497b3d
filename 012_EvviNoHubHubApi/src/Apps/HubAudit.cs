/*
 * Defines the HubAudit protobuf message: five scalar header fields, plus an EventData oneof whose
 * payload is one of six message types. The oneof is held in a single shared object slot with a
 * case tag. Writing runs from WriteTo through WriteRawMessage to InternalWriteTo, and
 * CalculateSize must agree with InternalWriteTo byte for byte. Parsing runs from
 * MergeFrom(CodedInputStream) through ReadRawMessage to InternalMergeFrom. Equals, GetHashCode,
 * MergeFrom and serialization all treat empty strings, EvtDsm and the None case as unset.
 * Unrecognised tags are kept in _unknownFields so they survive a read and rewrite.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace EvviNo.Hub.HubApi.Apps {

  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class HubAudit : pb::IMessage<HubAudit>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser; each parse starts from a fresh HubAudit built by the factory lambda.
    /// </summary>
    private static readonly pb::MessageParser<HubAudit> _parser = new pb::MessageParser<HubAudit>(() => new HubAudit());
    /// <summary>
    /// Stays null until an unrecognised field is read or merged, which is why hashing, sizing and
    /// writing check it for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<HubAudit> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks the message up by its position among HubAppsReflection's message types, so this
      // index depends on their order there.
      get { return global::EvviNo.Hub.HubApi.Apps.HubAppsReflection.Descriptor.MessageTypes[21]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public HubAudit() {
    }

    /// <summary>
    /// Makes a deep copy. Strings are immutable and the enum is a value, so they are assigned
    /// directly. The active oneof payload is cloned, so later edits to either message do not reach
    /// the other. Assigning through the property also sets eventDataCase_.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public HubAudit(HubAudit other) : this() {
      eventId_ = other.eventId_;
      eventSource_ = other.eventSource_;
      eventTime_ = other.eventTime_;
      correlationId_ = other.correlationId_;
      userUuid_ = other.userUuid_;
      switch (other.EventDataCase) {
        case EventDataOneofCase.WorkflowStatus:
          WorkflowStatus = other.WorkflowStatus.Clone();
          break;
        case EventDataOneofCase.WorkflowStepStatus:
          WorkflowStepStatus = other.WorkflowStepStatus.Clone();
          break;
        case EventDataOneofCase.DesiredState:
          DesiredState = other.DesiredState.Clone();
          break;
        case EventDataOneofCase.AppInstallRequest:
          AppInstallRequest = other.AppInstallRequest.Clone();
          break;
        case EventDataOneofCase.FetchMetaData:
          FetchMetaData = other.FetchMetaData.Clone();
          break;
        case EventDataOneofCase.AppStatus:
          AppStatus = other.AppStatus.Clone();
          break;
      }

      // Unrecognised fields are cloned too, so data this class cannot read is preserved in the
      // copy.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public HubAudit Clone() {
      return new HubAudit(this);
    }

    /// <summary>Field number for the "event_id" field.</summary>
    public const int EventIdFieldNumber = 1;
    /// <summary>
    /// Defaults to an empty string, not null, so the Length checks elsewhere never meet null.
    /// </summary>
    private string eventId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string EventId {
      get { return eventId_; }
      set {
        // CheckNotNull throws ArgumentNullException on null, which leaves the empty string as the
        // only unset value.
        eventId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "event_source" field.</summary>
    public const int EventSourceFieldNumber = 2;
    /// <summary>
    /// EvtDsm is the value treated as unset: it is skipped when hashing, writing, sizing and
    /// merging.
    /// </summary>
    private global::EvviNo.Hub.HubApi.Apps.EventSource eventSource_ = global::EvviNo.Hub.HubApi.Apps.EventSource.EvtDsm;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public EventSource EventSource {
      get { return eventSource_; }
      set {
        eventSource_ = value;
      }
    }

    /// <summary>Field number for the "event_time" field.</summary>
    public const int EventTimeFieldNumber = 3;
    private string eventTime_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string EventTime {
      get { return eventTime_; }
      set {
        eventTime_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "correlation_id" field.</summary>
    public const int CorrelationIdFieldNumber = 4;
    private string correlationId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string CorrelationId {
      get { return correlationId_; }
      set {
        correlationId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "user_uuid" field.</summary>
    public const int UserUuidFieldNumber = 5;
    private string userUuid_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string UserUuid {
      get { return userUuid_; }
      set {
        userUuid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "workflow_status" field.</summary>
    public const int WorkflowStatusFieldNumber = 6;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public WorkflowStatus WorkflowStatus {
      // Returns null unless this member is the active case, so reading a non-active member never
      // causes an invalid cast.
      get { return eventDataCase_ == EventDataOneofCase.WorkflowStatus ? (WorkflowStatus) eventData_ : null; }
      set {
        // All six members share eventData_, so setting one replaces any payload held before. For
        // example, setting WorkflowStatus and then DesiredState leaves WorkflowStatus returning
        // null. Assigning null sets the case to None.
        eventData_ = value;
        eventDataCase_ = value == null ? EventDataOneofCase.None : EventDataOneofCase.WorkflowStatus;
      }
    }

    /// <summary>Field number for the "workflow_step_status" field.</summary>
    public const int WorkflowStepStatusFieldNumber = 7;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public WorkflowStepStatus WorkflowStepStatus {
      get { return eventDataCase_ == EventDataOneofCase.WorkflowStepStatus ? (WorkflowStepStatus) eventData_ : null; }
      set {
        eventData_ = value;
        eventDataCase_ = value == null ? EventDataOneofCase.None : EventDataOneofCase.WorkflowStepStatus;
      }
    }

    /// <summary>Field number for the "desired_state" field.</summary>
    public const int DesiredStateFieldNumber = 8;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public DesiredState DesiredState {
      get { return eventDataCase_ == EventDataOneofCase.DesiredState ? (DesiredState) eventData_ : null; }
      set {
        eventData_ = value;
        eventDataCase_ = value == null ? EventDataOneofCase.None : EventDataOneofCase.DesiredState;
      }
    }

    /// <summary>Field number for the "app_install_request" field.</summary>
    public const int AppInstallRequestFieldNumber = 9;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public AppInstallRequest AppInstallRequest {
      get { return eventDataCase_ == EventDataOneofCase.AppInstallRequest ? (AppInstallRequest) eventData_ : null; }
      set {
        eventData_ = value;
        eventDataCase_ = value == null ? EventDataOneofCase.None : EventDataOneofCase.AppInstallRequest;
      }
    }

    /// <summary>Field number for the "fetch_metadata" field.</summary>
    public const int FetchMetaDataFieldNumber = 10;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public FetchMetaData FetchMetaData {
      get { return eventDataCase_ == EventDataOneofCase.FetchMetaData ? (FetchMetaData) eventData_ : null; }
      set {
        eventData_ = value;
        eventDataCase_ = value == null ? EventDataOneofCase.None : EventDataOneofCase.FetchMetaData;
      }
    }

    /// <summary>Field number for the "app_status" field.</summary>
    public const int AppStatusFieldNumber = 11;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public ExAppStatus AppStatus {
      get { return eventDataCase_ == EventDataOneofCase.AppStatus ? (ExAppStatus) eventData_ : null; }
      set {
        eventData_ = value;
        eventDataCase_ = value == null ? EventDataOneofCase.None : EventDataOneofCase.AppStatus;
      }
    }

    /// <summary>
    /// Single slot for the active oneof payload; its runtime type is meaningful only together with
    /// eventDataCase_.
    /// </summary>
    private object eventData_;
    /// <summary>Enum of possible cases for the "EventData" oneof.</summary>
    public enum EventDataOneofCase {
      /// <summary>
      /// None means no payload is set; each other case value equals the field number of its member,
      /// from 6 to 11.
      /// </summary>
      None = 0,
      WorkflowStatus = 6,
      WorkflowStepStatus = 7,
      DesiredState = 8,
      AppInstallRequest = 9,
      FetchMetaData = 10,
      AppStatus = 11,
    }
    private EventDataOneofCase eventDataCase_ = EventDataOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public EventDataOneofCase EventDataCase {
      get { return eventDataCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void ClearEventData() {
      eventDataCase_ = EventDataOneofCase.None;
      eventData_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as HubAudit);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(HubAudit other) {
      // Null compares unequal, including a non-HubAudit passed in through Equals(object), which
      // the as cast turns into null.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Strings are compared by value with the string != operator.
      if (EventId != other.EventId) return false;
      if (EventSource != other.EventSource) return false;
      if (EventTime != other.EventTime) return false;
      if (CorrelationId != other.CorrelationId) return false;
      if (UserUuid != other.UserUuid) return false;
      // Non-active oneof getters return null, and object.Equals(null, null) is true, so only the
      // active payloads are actually compared.
      if (!object.Equals(WorkflowStatus, other.WorkflowStatus)) return false;
      if (!object.Equals(WorkflowStepStatus, other.WorkflowStepStatus)) return false;
      if (!object.Equals(DesiredState, other.DesiredState)) return false;
      if (!object.Equals(AppInstallRequest, other.AppInstallRequest)) return false;
      if (!object.Equals(FetchMetaData, other.FetchMetaData)) return false;
      if (!object.Equals(AppStatus, other.AppStatus)) return false;
      if (EventDataCase != other.EventDataCase) return false;
      // Unknown fields take part in equality, so two messages that differ only in unrecognised
      // data are unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      // XOR-combines the hashes of non-default fields, starting from 1, so messages that are equal
      // under Equals hash alike.
      int hash = 1;
      if (EventId.Length != 0) hash ^= EventId.GetHashCode();
      if (EventSource != global::EvviNo.Hub.HubApi.Apps.EventSource.EvtDsm) hash ^= EventSource.GetHashCode();
      if (EventTime.Length != 0) hash ^= EventTime.GetHashCode();
      if (CorrelationId.Length != 0) hash ^= CorrelationId.GetHashCode();
      if (UserUuid.Length != 0) hash ^= UserUuid.GetHashCode();
      // Only the active oneof member is hashed, since the other getters would return null.
      if (eventDataCase_ == EventDataOneofCase.WorkflowStatus) hash ^= WorkflowStatus.GetHashCode();
      if (eventDataCase_ == EventDataOneofCase.WorkflowStepStatus) hash ^= WorkflowStepStatus.GetHashCode();
      if (eventDataCase_ == EventDataOneofCase.DesiredState) hash ^= DesiredState.GetHashCode();
      if (eventDataCase_ == EventDataOneofCase.AppInstallRequest) hash ^= AppInstallRequest.GetHashCode();
      if (eventDataCase_ == EventDataOneofCase.FetchMetaData) hash ^= FetchMetaData.GetHashCode();
      if (eventDataCase_ == EventDataOneofCase.AppStatus) hash ^= AppStatus.GetHashCode();
      // Mixes in the case number, for example 6 when WorkflowStatus is active and 0 when None.
      hash ^= (int) eventDataCase_;
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      // Produces a JSON rendering for debugging, which is also what the DebuggerDisplay attribute
      // shows.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Delegates to WriteRawMessage, which calls InternalWriteTo through IBufferMessage.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields at their default (empty string, EvtDsm, no payload) are not written. On
      // reading, absent fields keep those defaults, so the round trip is lossless. Tag 10 is field
      // 1 with wire type 2 (length-delimited).
      if (EventId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(EventId);
      }
      if (EventSource != global::EvviNo.Hub.HubApi.Apps.EventSource.EvtDsm) {
        // Tag 16 is field 2 with wire type 0 (varint). Every tag here is the field number times 8
        // plus the wire type, for example 26 = 3*8+2 and 90 = 11*8+2.
        output.WriteRawTag(16);
        output.WriteEnum((int) EventSource);
      }
      if (EventTime.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(EventTime);
      }
      if (CorrelationId.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(CorrelationId);
      }
      if (UserUuid.Length != 0) {
        output.WriteRawTag(42);
        output.WriteString(UserUuid);
      }
      // At most one of these six blocks runs, because eventDataCase_ names a single member.
      if (eventDataCase_ == EventDataOneofCase.WorkflowStatus) {
        output.WriteRawTag(50);
        output.WriteMessage(WorkflowStatus);
      }
      if (eventDataCase_ == EventDataOneofCase.WorkflowStepStatus) {
        output.WriteRawTag(58);
        output.WriteMessage(WorkflowStepStatus);
      }
      if (eventDataCase_ == EventDataOneofCase.DesiredState) {
        output.WriteRawTag(66);
        output.WriteMessage(DesiredState);
      }
      if (eventDataCase_ == EventDataOneofCase.AppInstallRequest) {
        output.WriteRawTag(74);
        output.WriteMessage(AppInstallRequest);
      }
      if (eventDataCase_ == EventDataOneofCase.FetchMetaData) {
        output.WriteRawTag(82);
        output.WriteMessage(FetchMetaData);
      }
      if (eventDataCase_ == EventDataOneofCase.AppStatus) {
        output.WriteRawTag(90);
        output.WriteMessage(AppStatus);
      }
      if (_unknownFields != null) {
        // Unknown fields are appended after the known ones, so a message that is read and
        // rewritten keeps them.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      // Must mirror InternalWriteTo exactly, or the length prefixes break when this message is
      // nested in another. Every field number is below 16, so each tag takes one byte, hence the 1
      // +. For example, an EventId of "abc" adds 1 + (1 length byte + 3) = 5.
      int size = 0;
      if (EventId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(EventId);
      }
      if (EventSource != global::EvviNo.Hub.HubApi.Apps.EventSource.EvtDsm) {
        // An enum costs its varint length, which depends on the numeric value of EventSource.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) EventSource);
      }
      if (EventTime.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(EventTime);
      }
      if (CorrelationId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(CorrelationId);
      }
      if (UserUuid.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(UserUuid);
      }
      if (eventDataCase_ == EventDataOneofCase.WorkflowStatus) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(WorkflowStatus);
      }
      if (eventDataCase_ == EventDataOneofCase.WorkflowStepStatus) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(WorkflowStepStatus);
      }
      if (eventDataCase_ == EventDataOneofCase.DesiredState) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DesiredState);
      }
      if (eventDataCase_ == EventDataOneofCase.AppInstallRequest) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(AppInstallRequest);
      }
      if (eventDataCase_ == EventDataOneofCase.FetchMetaData) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(FetchMetaData);
      }
      if (eventDataCase_ == EventDataOneofCase.AppStatus) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(AppStatus);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(HubAudit other) {
      // Merging from null changes nothing.
      if (other == null) {
        return;
      }
      // Only non-default scalar values overwrite this message. An empty string or EvtDsm in
      // other never clears a value already set here.
      if (other.EventId.Length != 0) {
        EventId = other.EventId;
      }
      if (other.EventSource != global::EvviNo.Hub.HubApi.Apps.EventSource.EvtDsm) {
        EventSource = other.EventSource;
      }
      if (other.EventTime.Length != 0) {
        EventTime = other.EventTime;
      }
      if (other.CorrelationId.Length != 0) {
        CorrelationId = other.CorrelationId;
      }
      if (other.UserUuid.Length != 0) {
        UserUuid = other.UserUuid;
      }
      switch (other.EventDataCase) {
        case EventDataOneofCase.WorkflowStatus:
          // A null getter means either no payload or a different active case. In that case a new
          // message is created and assigned, which switches the case and drops the old payload.
          // When the cases match, other's payload is merged into the existing one field by field.
          if (WorkflowStatus == null) {
            WorkflowStatus = new WorkflowStatus();
          }
          WorkflowStatus.MergeFrom(other.WorkflowStatus);
          break;
        case EventDataOneofCase.WorkflowStepStatus:
          if (WorkflowStepStatus == null) {
            WorkflowStepStatus = new WorkflowStepStatus();
          }
          WorkflowStepStatus.MergeFrom(other.WorkflowStepStatus);
          break;
        case EventDataOneofCase.DesiredState:
          if (DesiredState == null) {
            DesiredState = new DesiredState();
          }
          DesiredState.MergeFrom(other.DesiredState);
          break;
        case EventDataOneofCase.AppInstallRequest:
          if (AppInstallRequest == null) {
            AppInstallRequest = new AppInstallRequest();
          }
          AppInstallRequest.MergeFrom(other.AppInstallRequest);
          break;
        case EventDataOneofCase.FetchMetaData:
          if (FetchMetaData == null) {
            FetchMetaData = new FetchMetaData();
          }
          FetchMetaData.MergeFrom(other.FetchMetaData);
          break;
        case EventDataOneofCase.AppStatus:
          if (AppStatus == null) {
            AppStatus = new ExAppStatus();
          }
          AppStatus.MergeFrom(other.AppStatus);
          break;
      }

      // Carries other's unknown fields over as well, so merging loses no data this class cannot
      // read.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Delegates to ReadRawMessage, which calls InternalMergeFrom. Values read are merged onto
      // the current ones rather than replacing the message wholesale.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group; returning here stops reading when this message is
        // parsed as a group.
        if ((tag & 7) == 4) {
          return;
        }
        switch(tag) {
          default:
            // Any tag not listed is kept in _unknownFields instead of failing the parse. This
            // includes a known field number sent with a different wire type, since that yields a
            // different tag value.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A repeated occurrence of a scalar field overwrites the earlier value, so the last
            // one wins.
            EventId = input.ReadString();
            break;
          }
          case 16: {
            // The number is cast without checking it against the defined members, so an
            // unrecognised value is kept as that number.
            EventSource = (global::EvviNo.Hub.HubApi.Apps.EventSource) input.ReadEnum();
            break;
          }
          case 26: {
            EventTime = input.ReadString();
            break;
          }
          case 34: {
            CorrelationId = input.ReadString();
            break;
          }
          case 42: {
            UserUuid = input.ReadString();
            break;
          }
          case 50: {
            // If this member is already active, its content is first merged into the new builder,
            // so a second occurrence of field 6 combines with the first. If another member was
            // active, the assignment below replaces it and sets the case.
            WorkflowStatus subBuilder = new WorkflowStatus();
            if (eventDataCase_ == EventDataOneofCase.WorkflowStatus) {
              subBuilder.MergeFrom(WorkflowStatus);
            }
            input.ReadMessage(subBuilder);
            WorkflowStatus = subBuilder;
            break;
          }
          case 58: {
            WorkflowStepStatus subBuilder = new WorkflowStepStatus();
            if (eventDataCase_ == EventDataOneofCase.WorkflowStepStatus) {
              subBuilder.MergeFrom(WorkflowStepStatus);
            }
            input.ReadMessage(subBuilder);
            WorkflowStepStatus = subBuilder;
            break;
          }
          case 66: {
            DesiredState subBuilder = new DesiredState();
            if (eventDataCase_ == EventDataOneofCase.DesiredState) {
              subBuilder.MergeFrom(DesiredState);
            }
            input.ReadMessage(subBuilder);
            DesiredState = subBuilder;
            break;
          }
          case 74: {
            AppInstallRequest subBuilder = new AppInstallRequest();
            if (eventDataCase_ == EventDataOneofCase.AppInstallRequest) {
              subBuilder.MergeFrom(AppInstallRequest);
            }
            input.ReadMessage(subBuilder);
            AppInstallRequest = subBuilder;
            break;
          }
          case 82: {
            FetchMetaData subBuilder = new FetchMetaData();
            if (eventDataCase_ == EventDataOneofCase.FetchMetaData) {
              subBuilder.MergeFrom(FetchMetaData);
            }
            input.ReadMessage(subBuilder);
            FetchMetaData = subBuilder;
            break;
          }
          case 90: {
            // Follows the same pattern as the other oneof cases; note that the property is
            // AppStatus while the payload type is ExAppStatus.
            ExAppStatus subBuilder = new ExAppStatus();
            if (eventDataCase_ == EventDataOneofCase.AppStatus) {
              subBuilder.MergeFrom(AppStatus);
            }
            input.ReadMessage(subBuilder);
            AppStatus = subBuilder;
            break;
          }
        }
      }
    }

  }
}
#endregion Designer generated code
