#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace EvviNo.Hub.Sdk.ClientPlatform.Api {

  /// <summary>Holder for reflection information generated from hubapi.proto</summary>
  public static class HubapiReflection {
    #region Descriptor
    /// <summary>
    /// Single shared descriptor for the whole schema, written only by the static constructor below
    /// and never reassigned afterwards. It is assigned as the last step of that constructor, so a
    /// failure anywhere earlier leaves it unset. Such failures include bad Base64, a descriptor the
    /// library rejects, or a dependency that cannot be resolved. In that case the runtime throws
    /// TypeInitializationException on this and every later use of the class in that application
    /// domain.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Entry point for schema reflection: from it callers reach the message, enum and service
    /// descriptors, for example through MessageTypes or FindTypeByName. Message descriptors in
    /// MessageTypes come in the same order as the info array passed in the constructor, so index 0
    /// is HubMessage, index 1 is HubResponse and the last is TestMessage. Each one's ClrType points
    /// back to the matching class.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      // No lock is taken here: the runtime finishes the static constructor before this getter can
      // run, so every thread sees the same fully built descriptor, never a partial one.
      get { return descriptor; }
    }
    /// <summary>
    /// Runs once, on first access to any static member of the class, and the runtime serializes
    /// that run across threads. The work has two steps that must stay in this order: turn the text
    /// into bytes, then build the descriptor from those bytes. Reading the dependency descriptors
    /// in the argument list first triggers the static constructors of the Empty, Any and Struct
    /// reflection classes, so those descriptors exist before this one is cross-linked to them.
    /// </summary>
    static HubapiReflection() {
      // The fragments are joined with string.Concat and then Base64-decoded into a serialized file
      // descriptor in protobuf wire format. The split is only for line length, and the pieces must
      // be concatenated exactly as listed, since a dropped or reordered fragment changes the
      // bytes. An invalid character or bad length makes FromBase64String throw FormatException,
      // which surfaces as TypeInitializationException. The messages and enums encoded here must
      // match, in count and order, the CLR types registered in the next statement, or building the
      // descriptor fails.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CgxodWJhcGkucHJvdG8SBmh1YmFwaRobZ29vZ2xlL3Byb3RvYnVmL2VtcHR5",
            "LnByb3RvGhlnb29nbGUvcHJvdG9idWYvYW55LnByb3RvGhxnb29nbGUvcHJv",
            "dG9idWYvc3RydWN0LnByb3RvIsoCCgpIdWJNZXNzYWdlEgoKAmlkGAEgASgJ",
            "EgwKBG5hbWUYAiABKAkSJQoGc3RhdHVzGAMgASgOMhUuaHViYXBpLk1lc3Nh",
            "Z2VTdGF0dXMSDgoGc291cmNlGAQgASgJEhMKC2Rlc3RpbmF0aW9uGAUgASgJ",
            "EiIKBm5vdGlmeRgGIAEoDjISLmh1YmFwaS5Ob3RpZnlUeXBlEgwKBHdhaXQY",
            "ByABKAgSFwoPc3Vic2NyaXB0aW9uX2lkGAggASgJEjYKCnByb3BlcnRpZXMY",
            "CSADKAsyIi5odWJhcGkuSHViTWVzc2FnZS5Qcm9wZXJ0aWVzRW50cnkSIAoH",
            "Y29udGVudBgKIAEoCzIPLmh1YmFwaS5IdWJEYXRhGjEKD1Byb3BlcnRpZXNF",
            "bnRyeRILCgNrZXkYASABKAkSDQoFdmFsdWUYAiABKAk6AjgBIvUBCgtIdWJS",
            "ZXNwb25zZRIKCgJpZBgBIAEoCRIlCgZzdGF0dXMYAiABKA4yFS5odWJhcGku",
            "TWVzc2FnZVN0YXR1cxIVCg1lcnJvcl9tZXNzYWdlGAMgASgJEg4KBnNvdXJj",
            "ZRgEIAEoCRI3Cgpwcm9wZXJ0aWVzGAkgAygLMiMuaHViYXBpLkh1YlJlc3Bv",
            "bnNlLlByb3BlcnRpZXNFbnRyeRIgCgdjb250ZW50GAogASgLMg8uaHViYXBp",
            "Lkh1YkRhdGEaMQoPUHJvcGVydGllc0VudHJ5EgsKA2tleRgBIAEoCRINCgV2",
            "YWx1ZRgCIAEoCToCOAEigAEKFUNsaWVudFNldHRpbmdzUmVxdWVzdBISCgpy",
            "ZXF1ZXN0X2lkGAEgASgJEhAKCGxvY2F0aW9uGAIgASgJEioKDXByb3RvY29s",
            "X3R5cGUYAyABKA4yEy5odWJhcGkuSXBjUHJvdG9jb2wSFQoNaW5jbHVkZV9j",
            "ZXJ0cxgEIAEoCCLEAQoWQ2xpZW50U2V0dGluZ3NSZXNwb25zZRISCgpyZXF1",
            "ZXN0X2lkGAEgASgJEhUKDWNsaWVudF9zZWNyZXQYAiABKAkSJQoFY2VydHMY",
            "AyABKAsyFi5odWJhcGkuSHViQ2VydGlmaWNhdGUSKgoIcHJvdG9jb2wYBCAB",
            "KAsyGC5odWJhcGkuUHJvdG9jb2xTZXR0aW5ncxIsCgZzdGF0dXMYBSABKA4y",
            "HC5odWJhcGkuQ2xpZW50U2V0dGluZ3NTdGF0dXMikgEKDkNsaWVudFNldHRp",
            "bmdzEhAKCGxvY2F0aW9uGAEgASgJEigKCHNlY3VyaXR5GAIgASgLMhYuaHVi",
            "YXBpLkNsaWVudFNlY3VyaXR5EioKCHByb3RvY29sGAMgASgLMhguaHViYXBp",
            "LlByb3RvY29sU2V0dGluZ3MSGAoQcGx1Z2luX2NvbnRhaW5lchgEIAEoCSKE",
            "AQoQUHJvdG9jb2xTZXR0aW5ncxIsCgRncnBjGAEgASgLMhwuaHViYXBpLkdy",
            "cGNQcm90b2NvbFNldHRpbmdzSAASOQoLbmFtZWRfcGlwZXMYAiABKAsyIi5o",
            "dWJhcGkuTmFtZWRQaXBlc1Byb3RvY29sU2V0dGluZ3NIAEIHCgV2YWx1ZSJX",
            "ChRHcnBjUHJvdG9jb2xTZXR0aW5ncxIUCgxob3N0X2FkZHJlc3MYASABKAkS",
            "EQoJaG9zdF9wb3J0GAIgASgJEhYKDmVuYWJsZV9sb2dnaW5nGAMgASgIIi8K",
            "Gk5hbWVkUGlwZXNQcm90b2NvbFNldHRpbmdzEhEKCXBpcGVfbmFtZRgBIAEo",
            "CSKwAQoOQ2xpZW50U2VjdXJpdHkSFQoNZGlzYWJsZV9hZG1pbhgBIAEoCBIV",
            "Cg1jbGllbnRfc2VjcmV0GAIgASgJEhkKEW5ld19jbGllbnRfc2VjcmV0GAMg",
            "ASgJEiUKBWNlcnRzGAQgASgLMhYuaHViYXBpLkh1YkNlcnRpZmljYXRlEi4K",
            "FHJlbW90ZV9hc3NlbWJseV9pbmZvGAUgASgLMhAuaHViYXBpLkZpbGVJbmZv",
            "IkoKDkh1YkNlcnRpZmljYXRlEg8KB2NhX2NlcnQYASABKAkSEwoLY2xpZW50",
            "X2NlcnQYAiABKAkSEgoKY2xpZW50X2tleRgDIAEoCSI6CghGaWxlSW5mbxIM",
            "CgRuYW1lGAEgASgJEgwKBHBhdGgYAiABKAkSEgoKcHVibGljX2tleRgDIAEo",
            "CSIuCgtIdWJEYXRhTGlzdBIfCgZ2YWx1ZXMYASADKAsyDy5odWJhcGkuSHVi",
            "RGF0YSJ8CgpIdWJEYXRhTWFwEi4KBnZhbHVlcxgBIAMoCzIeLmh1YmFwaS5I",
            "dWJEYXRhTWFwLlZhbHVlc0VudHJ5Gj4KC1ZhbHVlc0VudHJ5EgsKA2tleRgB",
            "IAEoCRIeCgV2YWx1ZRgCIAEoCzIPLmh1YmFwaS5IdWJEYXRhOgI4ASKyAwoH",
            "SHViRGF0YRIwCgpudWxsX3ZhbHVlGAEgASgOMhouZ29vZ2xlLnByb3RvYnVm",
            "Lk51bGxWYWx1ZUgAEhYKDHN0cmluZ192YWx1ZRgCIAEoCUgAEhUKC2ludDMy",
            "X3ZhbHVlGAMgASgFSAASFQoLaW50NjRfdmFsdWUYBCABKANIABIWCgx1aW50",
            "MzJfdmFsdWUYBSABKA1IABIWCgx1aW50NjRfdmFsdWUYBiABKARIABIUCgpi",
            "b29sX3ZhbHVlGAcgASgISAASFQoLZmxvYXRfdmFsdWUYCCABKAJIABIWCgxk",
            "b3VibGVfdmFsdWUYCSABKAFIABIWCgxvYmplY3RfdmFsdWUYCiABKAlIABIW",
            "CgxiaW5hcnlfdmFsdWUYCyABKAxIABItCg1tZXNzYWdlX3ZhbHVlGAwgASgL",
            "MhQuZ29vZ2xlLnByb3RvYnVmLkFueUgAEikKCmxpc3RfdmFsdWUYDSABKAsy",
            "Ey5odWJhcGkuSHViRGF0YUxpc3RIABInCgltYXBfdmFsdWUYDiABKAsyEi5o",
            "dWJhcGkuSHViRGF0YU1hcEgAQgcKBXZhbHVlIiMKDUNhY2hlU2V0dGluZ3MS",
            "EgoKcGVyc2lzdGVudBgBIAEoCCK7BQoRSHViTWVzc2FnZVdyYXBwZXISCgoC",
            "aWQYASABKAkSLQoPaHViX21lc3NhZ2VfbXNnGAQgASgLMhIuaHViYXBpLkh1",
            "Yk1lc3NhZ2VIABIvChBodWJfcmVzcG9uc2VfbXNnGAUgASgLMhMuaHViYXBp",
            "Lkh1YlJlc3BvbnNlSAASJwoMaHViX2RhdGFfbXNnGAYgASgLMg8uaHViYXBp",
            "Lkh1YkRhdGFIABI5ChBzZXR0aW5nc19yZXF1ZXN0GAcgASgLMh0uaHViYXBp",
            "LkNsaWVudFNldHRpbmdzUmVxdWVzdEgAEjsKEXNldHRpbmdzX3Jlc3BvbnNl",
            "GAggASgLMh4uaHViYXBpLkNsaWVudFNldHRpbmdzUmVzcG9uc2VIABI1ChNj",
            "b25uZWN0X3JlcXVlc3RfbXNnGAkgASgLMhYuaHViYXBpLkNvbm5lY3RSZXF1",
            "ZXN0SAASNwoUY29ubmVjdF9yZXNwb25zZV9tc2cYCiABKAsyFy5odWJhcGku",
            "Q29ubmVjdFJlc3BvbnNlSAASOQoVc3Vic2NyaWJlX3JlcXVlc3RfbXNnGAsg",
            "ASgLMhguaHViYXBpLlN1YnNjcmliZVJlcXVlc3RIABI8ChZzdWJzY3JpYmVf",
            "cmVzcG9uc2VfbXNnGAwgASgLMhouaHViYXBpLlN1YnNjcmliZVJlc3Bzb25z",
            "ZUgAEj0KF3Vuc3Vic2NyaWJlX3JlcXVlc3RfbXNnGA0gASgLMhouaHViYXBp",
            "LlVuc3Vic2NyaWJlUmVxdWVzdEgAEi8KEWlzX3N1YnNjcmliZWRfbXNnGA4g",
            "ASgLMhIuaHViYXBpLkh1Yk1lc3NhZ2VIABI3ChlnZXRfc3Vic2NyaXB0aW9u",
            "X21hc2tfbXNnGA8gASgLMhIuaHViYXBpLkh1Yk1lc3NhZ2VIAEIHCgV2YWx1",
            "ZSKeAQoOQ29ubmVjdFJlcXVlc3QSEAoIbG9jYXRpb24YASABKAkSFQoNY2xp",
            "ZW50X3NlY3JldBgCIAEoCRIZChFuZXdfY2xpZW50X3NlY3JldBgDIAEoCRIz",
            "Cg1waXBlX3NldHRpbmdzGAogASgLMhouaHViYXBpLlBpcGVDb25uZWN0U2V0",
            "dGluZ0gAQhMKEXByb3RvY29sX3NldHRpbmdzInYKElBpcGVDb25uZWN0U2V0",
            "dGluZxIbChNzZXBhcmF0ZV93cml0ZV9waXBlGAEgASgIEhwKFHBhcmVudF9j",
            "b25uZWN0aW9uX2lkGAIgASgJEiUKBWNlcnRzGAMgASgLMhYuaHViYXBpLkh1",
            "YkNlcnRpZmljYXRlImsKD0Nvbm5lY3RSZXNwb25zZRIKCgJpZBgBIAEoCRIV",
            "Cg1lcnJvcl9tZXNzYWdlGAIgASgJEjUKEGNvbm5lY3Rpb25fc3RhdGUYAyAB",
            "KA4yGy5odWJhcGkuSG9zdENvbm5lY3Rpb25TdGF0ZSI/ChBTdWJzY3JpYmVS",
            "ZXF1ZXN0EisKDXN1YnNjcmlwdGlvbnMYASADKAsyFC5odWJhcGkuU3Vic2Ny",
            "aXB0aW9uIoIBChJTdWJzY3JpcHRpb25TdGF0dXMSCgoCaWQYASABKAkSEgoK",
            "c3Vic2NyaWJlZBgCIAEoCBIVCg1lcnJvcl9tZXNzYWdlGAMgASgJEjUKEGNv",
            "bmRpdGlvbl9yZWNvcmQYBCABKAsyGy5odWJhcGkuRGF0YUNvbmRpdGlvblJl",
            "Y29yZCJYChNEYXRhQ29uZGl0aW9uUmVjb3JkEhkKD2RhdGFfbWF0Y2hfaGFz",
            "aBgBIAEoCUgAEh0KE2RhdGFfbm90X21hdGNoX2hhc2gYAiABKAlIAEIHCgV2",
            "YWx1ZSJeChJTdWJzY3JpYmVSZXNwc29uc2USFQoNZmFpbHVyZV9jb3VudBgB",
            "IAEoBRIxCg1zdWJzY3JpcHRpb25zGAIgAygLMhouaHViYXBpLlN1YnNjcmlw",
            "dGlvblN0YXR1cyK3AgoMU3Vic2NyaXB0aW9uEgoKAmlkGAEgASgJEgwKBG5h",
            "bWUYAiABKAkSIgoGbm90aWZ5GAMgASgOMhIuaHViYXBpLk5vdGlmeVR5cGUS",
            "JQoIbXNnX3R5cGUYBCABKA4yEy5odWJhcGkuTWVzc2FnZVR5cGUSFAoMbWF4",
            "X2hhbmRsZXJzGAUgASgFEhgKEGFsbG93ZWRfaGFuZGxlcnMYBiADKAkSIAoY",
            "cmVxdWlyZXNfYWRtaW5fcHVibGlzaGVyGAcgASgIEh4KFnJlcXVpcmVzX2Fk",
            "bWluX2hhbmRsZXIYCCABKAgSEAoIbG9jYXRpb24YCSABKAkSFAoMaGFuZGxl",
            "cl9uYW1lGAogASgJEigKCWNvbmRpdGlvbhgLIAEoCzIVLmh1YmFwaS5EYXRh",
            "Q29uZGl0aW9uIiEKElVuc3Vic2NyaWJlUmVxdWVzdBILCgNpZHMYASADKAki",
            "agoNRGF0YUNvbmRpdGlvbhIlCgpkYXRhX21hdGNoGAEgASgLMg8uaHViYXBp",
            "Lkh1YkRhdGFIABIpCg5kYXRhX25vdF9tYXRjaBgCIAEoCzIPLmh1YmFwaS5I",
            "dWJEYXRhSABCBwoFdmFsdWUiJgoRQ29ubmVjdFRyYWNlRXZlbnQSEQoJY2xp",
            "ZW50X2lkGAEgASgJIikKFERpc2Nvbm5lY3RUcmFjZUV2ZW50EhEKCWNsaWVu",
            "dF9pZBgBIAEoCSKNAQoTU3Vic2NyaWJlVHJhY2VFdmVudBIRCgljbGllbnRf",
            "aWQYASABKAkSCgoCaWQYAiABKAkSDAoEbmFtZRgDIAEoCRIlCghtc2dfdHlw",
            "ZRgEIAEoDjITLmh1YmFwaS5NZXNzYWdlVHlwZRIiCgZub3RpZnkYBSABKA4y",
            "Ei5odWJhcGkuTm90aWZ5VHlwZSK/AQoRTWVzc2FnZVRyYWNlRXZlbnQSEQoJ",
            "Y2xpZW50X2lkGAEgASgJEgoKAmlkGAIgASgJEgwKBG5hbWUYAyABKAkSJQoG",
            "c3RhdHVzGAQgASgOMhUuaHViYXBpLk1lc3NhZ2VTdGF0dXMSIgoGbm90aWZ5",
            "GAUgASgOMhIuaHViYXBpLk5vdGlmeVR5cGUSEwoLZGVzdGluYXRpb24YBiAB",
            "KAkSHQoVZGVzdGluYXRpb25fY2xpZW50X2lkGAcgASgJIpwBChJSZXNwb25z",
            "ZVRyYWNlRXZlbnQSEQoJY2xpZW50X2lkGAEgASgJEgoKAmlkGAIgASgJEgwK",
            "BG5hbWUYAyABKAkSJQoGc3RhdHVzGAQgASgOMhUuaHViYXBpLk1lc3NhZ2VT",
            "dGF0dXMSIgoGbm90aWZ5GAUgASgOMhIuaHViYXBpLk5vdGlmeVR5cGUSDgoG",
            "c291cmNlGAYgASgJIo8CCgtUZXN0TWVzc2FnZRISCgp0ZXN0X3ZhbHVlGAsg",
            "ASgJEi4KCm51bGxfdmFsdWUYASABKA4yGi5nb29nbGUucHJvdG9idWYuTnVs",
            "bFZhbHVlEhQKDHN0cmluZ192YWx1ZRgCIAEoCRITCgtpbnQzMl92YWx1ZRgD",
            "IAEoBRITCgtpbnQ2NF92YWx1ZRgEIAEoAxIUCgx1aW50MzJfdmFsdWUYBSAB",
            "KA0SFAoMdWludDY0X3ZhbHVlGAYgASgEEhIKCmJvb2xfdmFsdWUYByABKAgS",
            "EwoLZmxvYXRfdmFsdWUYCCABKAISFAoMZG91YmxlX3ZhbHVlGAkgASgBEhEK",
            "CXZhbHVlTGlzdBgKIAMoCSqpAQoLSXBjUHJvdG9jb2wSFQoRSVBDX1BST1RP",
            "Q09MX0dSUEMQABIdChlJUENfUFJPVE9DT0xfQVBQX1NFUlZJQ0VTEAESHAoY",
            "SVBDX1BST1RPQ09MX05BTUVEX1BJUEVTEAISGwoXSVBDX1BST1RPQ09MX05B",
            "TUVEX1BJUEUQAhIlCiFJUENfUFJPVE9DT0xfTkFNRURfUElQRVNfUFJPVE9D",
            "T0wQAhoCEAEqPwoLTWVzc2FnZVR5cGUSFgoSTUVTU0FHRV9UWVBFX0VWRU5U",
            "EAASGAoUTUVTU0FHRV9UWVBFX1JFUVVFU1QQASrzAgoNTWVzc2FnZVN0YXR1",
            "cxIXChNNRVNTQUdFX1NUQVRVU19OT05FEAASFwoTTUVTU0FHRV9TVEFUVVNf",
            "U0VOVBAKEh4KGk1FU1NBR0VfU1RBVFVTX1NUUkVBTV9EQVRBEAsSGwoXTUVT",
            "U0FHRV9TVEFUVVNfUkVQTEFZRUQQDBIgChxNRVNTQUdFX1NUQVRVU19OT1Rf",
            "UFJPQ0VTU0VEEA0SGQoVTUVTU0FHRV9TVEFUVVNfRkFJTEVEEGQSHAoXTUVT",
            "U0FHRV9TVEFUVVNfQ09NUExFVEUQyAESGwoWTUVTU0FHRV9TVEFUVVNfU1VD",
            "Q0VTUxDIARIcChdNRVNTQUdFX1NUQVRVU19DQU5DRUxFRBDMARIfChpNRVNT",
            "QUdFX1NUQVRVU19CQURfUkVRVUVTVBCQAxIdChhNRVNTQUdFX1NUQVRVU19O",
            "T1RfRk9VTkQQlAMSGQoUTUVTU0FHRV9TVEFUVVNfRVJST1IQ9AMaAhABKogB",
            "CgpOb3RpZnlUeXBlEhcKE05PVElGWV9UWVBFX0RFRkFVTFQQABIUChBOT1RJ",
            "RllfVFlQRV9OT05FEAASFgoSTk9USUZZX1RZUEVfQkVGT1JFEAESGAoUTk9U",
            "SUZZX1RZUEVfQ09NUExFVEUQAhIVChFOT1RJRllfVFlQRV9BRlRFUhACGgIQ",
            "ASruAQoUQ2xpZW50U2V0dGluZ3NTdGF0dXMSHwobQ0xJRU5UX1NFVFRJTkdT",
            "X1NUQVRVU19OT05FEAASHgoaQ0xJRU5UX1NFVFRJTkdTX1NUQVRVU19BQ0sQ",
            "ARIiCh5DTElFTlRfU0VUVElOR1NfU1RBVFVTX1BFTkRJTkcQAhIgChxDTElF",
            "TlRfU0VUVElOR1NfU1RBVFVTX0VSUk9SEAMSJgoiQ0xJRU5UX1NFVFRJTkdT",
            "X1NUQVRVU19OT19TRUNVUklUWRAEEicKI0NMSUVOVF9TRVRUSU5HU19TVEFU",
            "VVNfRElTQ09OTkVDVEVEEAUq7wEKD0NhY2hlQWN0aW9uVHlwZRIaChZDQUNI",
            "RV9BQ1RJT05fVFlQRV9OT05FEAASKAokQ0FDSEVfQUNUSU9OX1RZUEVfU0VU",
            "X0NBQ0hFX1NFVFRJTkdTEAESGQoVQ0FDSEVfQUNUSU9OX1RZUEVfR0VUEAIS",
            "GQoVQ0FDSEVfQUNUSU9OX1RZUEVfU0VUEAMSIQodQ0FDSEVfQUNUSU9OX1RZ",
            "UEVfREVMRVRFX0RBVEEQBBIaChZDQUNIRV9BQ1RJT05fVFlQRV9IQVNIEAUS",
            "IQodQ0FDSEVfQUNUSU9OX1RZUEVfREFUQV9FWElTVFMQBipNCg5DYWNoZUV2",
            "ZW50VHlwZRIZChVDQUNIRV9FVkVOVF9UWVBFX05PTkUQABIgChxDQUNIRV9F",
            "VkVOVF9UWVBFX0RBVEFfVVBEQVRFEAEqhQUKE0hvc3RDb25uZWN0aW9uU3Rh",
            "dGUSIQodSE9TVF9DT05ORUNUSU9OX1NUQVRFX1VOS05PV04QABIjCh9IT1NU",
            "X0NPTk5FQ1RJT05fU1RBVEVfQ09OTkVDVEVEEAESJwojSE9TVF9DT05ORUNU",
            "SU9OX1NUQVRFX0dFTkVSSUNfRVJST1IQAhIrCidIT1NUX0NPTk5FQ1RJT05f",
            "U1RBVEVfQ09OTkVDVElPTl9DTE9TRUQQAxIyCi5IT1NUX0NPTk5FQ1RJT05f",
            "U1RBVEVfRVJST1JfSE9TVF9OT1RfUkVBQ0hBQkxFEAQSIgoeSE9TVF9DT05O",
            "RUNUSU9OX1NUQVRFX1JFSkVDVEVEEAUSKgomSE9TVF9DT05ORUNUSU9OX1NU",
            "QVRFX1BFTkRJTkdfQVBQUk9WQUwQBhIoCiRIT1NUX0NPTk5FQ1RJT05fU1RB",
            "VEVfRVhDRVBUSU9OX0FVVEgQBxImCiJIT1NUX0NPTk5FQ1RJT05fU1RBVEVf",
            "RElTQ09OTkVDVEVEEAgSKgomSE9TVF9DT05ORUNUSU9OX1NUQVRFX1BST0NF",
            "U1NfUkVKRUNURUQQCRIuCipIT1NUX0NPTk5FQ1RJT05fU1RBVEVfUE9MSUNZ",
            "X1RBR1NfUkVKRUNURUQQChIoCiRIT1NUX0NPTk5FQ1RJT05fU1RBVEVfQ1JJ",
            "VElDQUxfRVJST1IQCxIkCiBIT1NUX0NPTk5FQ1RJT05fU1RBVEVfUElQRV9F",
            "UlJPUhAMEioKJkhPU1RfQ09OTkVDVElPTl9TVEFURV9TSFVURE9XTl9SRVFV",
            "RVNUEA0SIgoeSE9TVF9DT05ORUNUSU9OX1NUQVRFX1NUT1BQSU5HEA4qpQEK",
            "EFN1YnNjcmlwdGlvblR5cGUSJAogU1VCU0NSSVBUSU9OX1RZUEVfTk9UX1JF",
            "R0lTVEVSRUQQABIgChxTVUJTQ1JJUFRJT05fVFlQRV9MT0NBTF9PTkxZEAES",
            "IQodU1VCU0NSSVBUSU9OX1RZUEVfUkVNT1RFX09OTFkQAhImCiJTVUJTQ1JJ",
            "UFRJT05fVFlQRV9MT0NBTF9BTkRfUkVNT1RFEAMy3AQKB0h1Ykhvc3QSPAoH",
            "Q29ubmVjdBIWLmh1YmFwaS5Db25uZWN0UmVxdWVzdBoXLmh1YmFwaS5Db25u",
            "ZWN0UmVzcG9uc2UiABJDChJTdGFydE1lc3NhZ2VTdHJlYW0SEy5odWJhcGku",
            "SHViUmVzcG9uc2UaEi5odWJhcGkuSHViTWVzc2FnZSIAKAEwARJFChFTdG9w",
            "TWVzc2FnZVN0cmVhbRIWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRoWLmdvb2ds",
            "ZS5wcm90b2J1Zi5FbXB0eSIAEkMKCVN1YnNjcmliZRIYLmh1YmFwaS5TdWJz",
            "Y3JpYmVSZXF1ZXN0GhouaHViYXBpLlN1YnNjcmliZVJlc3Bzb25zZSIAEkcK",
            "C1Vuc3Vic2NyaWJlEhouaHViYXBpLlVuc3Vic2NyaWJlUmVxdWVzdBoaLmh1",
            "YmFwaS5TdWJzY3JpYmVSZXNwc29uc2UiABI5CgxQdWJsaXNoRXZlbnQSEi5o",
            "dWJhcGkuSHViTWVzc2FnZRoTLmh1YmFwaS5IdWJSZXNwb25zZSIAEjsKDlB1",
            "Ymxpc2hSZXF1ZXN0EhIuaHViYXBpLkh1Yk1lc3NhZ2UaEy5odWJhcGkuSHVi",
            "UmVzcG9uc2UiABI8ChNJc01lc3NhZ2VSZWdpc3RlcmVkEhIuaHViYXBpLkh1",
            "Yk1lc3NhZ2UaDy5odWJhcGkuSHViRGF0YSIAEkMKGkdldE1lc3NhZ2VSZWdp",
            "c3RyYXRpb25NYXNrEhIuaHViYXBpLkh1Yk1lc3NhZ2UaDy5odWJhcGkuSHVi",
            "RGF0YSIAQiZQAaoCIUV2dmlOby5IdWIuU2RrLkNsaWVudFBsYXRmb3JtLkFw",
            "aWIGcHJvdG8z"));
      // Builds and cross-links the descriptor from the decoded bytes and the three imported
      // well-known descriptors, which must match the file's imports. It also takes type info with
      // the nine top-level enums, no extensions, and one entry per top-level message. Each entry
      // gives the class, its static Parser, C# property names in field order (reflection access
      // finds properties by these names), oneof names, no nested enums or extensions, and nested
      // types. Oneof names group fields, so HubData's fourteen value properties share the single
      // case Value. The single null nested entry on HubMessage, HubResponse and HubDataMap stands
      // for a nested type with no class of its own.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.AnyReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.StructReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.IpcProtocol), typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.MessageType), typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.MessageStatus), typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.NotifyType), typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.ClientSettingsStatus), typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.CacheActionType), typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.CacheEventType), typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.HostConnectionState), typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.SubscriptionType), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.HubMessage), global::EvviNo.Hub.Sdk.ClientPlatform.Api.HubMessage.Parser, new[]{ "Id", "Name", "Status", "Source", "Destination", "Notify", "Wait", "SubscriptionId", "Properties", "Content" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.HubResponse), global::EvviNo.Hub.Sdk.ClientPlatform.Api.HubResponse.Parser, new[]{ "Id", "Status", "ErrorMessage", "Source", "Properties", "Content" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.ClientSettingsRequest), global::EvviNo.Hub.Sdk.ClientPlatform.Api.ClientSettingsRequest.Parser, new[]{ "RequestId", "Location", "ProtocolType", "IncludeCerts" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.ClientSettingsResponse), global::EvviNo.Hub.Sdk.ClientPlatform.Api.ClientSettingsResponse.Parser, new[]{ "RequestId", "ClientSecret", "Certs", "Protocol", "Status" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.ClientSettings), global::EvviNo.Hub.Sdk.ClientPlatform.Api.ClientSettings.Parser, new[]{ "Location", "Security", "Protocol", "PluginContainer" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.ProtocolSettings), global::EvviNo.Hub.Sdk.ClientPlatform.Api.ProtocolSettings.Parser, new[]{ "Grpc", "NamedPipes" }, new[]{ "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.GrpcProtocolSettings), global::EvviNo.Hub.Sdk.ClientPlatform.Api.GrpcProtocolSettings.Parser, new[]{ "HostAddress", "HostPort", "EnableLogging" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.NamedPipesProtocolSettings), global::EvviNo.Hub.Sdk.ClientPlatform.Api.NamedPipesProtocolSettings.Parser, new[]{ "PipeName" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.ClientSecurity), global::EvviNo.Hub.Sdk.ClientPlatform.Api.ClientSecurity.Parser, new[]{ "DisableAdmin", "ClientSecret", "NewClientSecret", "Certs", "RemoteAssemblyInfo" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.HubCertificate), global::EvviNo.Hub.Sdk.ClientPlatform.Api.HubCertificate.Parser, new[]{ "CaCert", "ClientCert", "ClientKey" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.FileInfo), global::EvviNo.Hub.Sdk.ClientPlatform.Api.FileInfo.Parser, new[]{ "Name", "Path", "PublicKey" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.HubDataList), global::EvviNo.Hub.Sdk.ClientPlatform.Api.HubDataList.Parser, new[]{ "Values" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.HubDataMap), global::EvviNo.Hub.Sdk.ClientPlatform.Api.HubDataMap.Parser, new[]{ "Values" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.HubData), global::EvviNo.Hub.Sdk.ClientPlatform.Api.HubData.Parser, new[]{ "NullValue", "StringValue", "Int32Value", "Int64Value", "Uint32Value", "Uint64Value", "BoolValue", "FloatValue", "DoubleValue", "ObjectValue", "BinaryValue", "MessageValue", "ListValue", "MapValue" }, new[]{ "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.CacheSettings), global::EvviNo.Hub.Sdk.ClientPlatform.Api.CacheSettings.Parser, new[]{ "Persistent" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.HubMessageWrapper), global::EvviNo.Hub.Sdk.ClientPlatform.Api.HubMessageWrapper.Parser, new[]{ "Id", "HubMessageMsg", "HubResponseMsg", "HubDataMsg", "SettingsRequest", "SettingsResponse", "ConnectRequestMsg", "ConnectResponseMsg", "SubscribeRequestMsg", "SubscribeResponseMsg", "UnsubscribeRequestMsg", "IsSubscribedMsg", "GetSubscriptionMaskMsg" }, new[]{ "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.ConnectRequest), global::EvviNo.Hub.Sdk.ClientPlatform.Api.ConnectRequest.Parser, new[]{ "Location", "ClientSecret", "NewClientSecret", "PipeSettings" }, new[]{ "ProtocolSettings" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.PipeConnectSetting), global::EvviNo.Hub.Sdk.ClientPlatform.Api.PipeConnectSetting.Parser, new[]{ "SeparateWritePipe", "ParentConnectionId", "Certs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.ConnectResponse), global::EvviNo.Hub.Sdk.ClientPlatform.Api.ConnectResponse.Parser, new[]{ "Id", "ErrorMessage", "ConnectionState" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.SubscribeRequest), global::EvviNo.Hub.Sdk.ClientPlatform.Api.SubscribeRequest.Parser, new[]{ "Subscriptions" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.SubscriptionStatus), global::EvviNo.Hub.Sdk.ClientPlatform.Api.SubscriptionStatus.Parser, new[]{ "Id", "Subscribed", "ErrorMessage", "ConditionRecord" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.DataConditionRecord), global::EvviNo.Hub.Sdk.ClientPlatform.Api.DataConditionRecord.Parser, new[]{ "DataMatchHash", "DataNotMatchHash" }, new[]{ "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.SubscribeRespsonse), global::EvviNo.Hub.Sdk.ClientPlatform.Api.SubscribeRespsonse.Parser, new[]{ "FailureCount", "Subscriptions" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.Subscription), global::EvviNo.Hub.Sdk.ClientPlatform.Api.Subscription.Parser, new[]{ "Id", "Name", "Notify", "MsgType", "MaxHandlers", "AllowedHandlers", "RequiresAdminPublisher", "RequiresAdminHandler", "Location", "HandlerName", "Condition" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.UnsubscribeRequest), global::EvviNo.Hub.Sdk.ClientPlatform.Api.UnsubscribeRequest.Parser, new[]{ "Ids" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.DataCondition), global::EvviNo.Hub.Sdk.ClientPlatform.Api.DataCondition.Parser, new[]{ "DataMatch", "DataNotMatch" }, new[]{ "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.ConnectTraceEvent), global::EvviNo.Hub.Sdk.ClientPlatform.Api.ConnectTraceEvent.Parser, new[]{ "ClientId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.DisconnectTraceEvent), global::EvviNo.Hub.Sdk.ClientPlatform.Api.DisconnectTraceEvent.Parser, new[]{ "ClientId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.SubscribeTraceEvent), global::EvviNo.Hub.Sdk.ClientPlatform.Api.SubscribeTraceEvent.Parser, new[]{ "ClientId", "Id", "Name", "MsgType", "Notify" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.MessageTraceEvent), global::EvviNo.Hub.Sdk.ClientPlatform.Api.MessageTraceEvent.Parser, new[]{ "ClientId", "Id", "Name", "Status", "Notify", "Destination", "DestinationClientId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.ResponseTraceEvent), global::EvviNo.Hub.Sdk.ClientPlatform.Api.ResponseTraceEvent.Parser, new[]{ "ClientId", "Id", "Name", "Status", "Notify", "Source" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.Sdk.ClientPlatform.Api.TestMessage), global::EvviNo.Hub.Sdk.ClientPlatform.Api.TestMessage.Parser, new[]{ "TestValue", "NullValue", "StringValue", "Int32Value", "Int64Value", "Uint32Value", "Uint64Value", "BoolValue", "FloatValue", "DoubleValue", "ValueList" }, null, null, null, null)
          }));
    }
    #endregion
  }
}
#endregion Designer generated code
