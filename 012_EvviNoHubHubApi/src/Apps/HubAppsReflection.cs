#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace EvviNo.Hub.HubApi.Apps {

  /// <summary>Holder for reflection information generated from protos/HubApps.proto</summary>
  public static partial class HubAppsReflection {
    #region Descriptor
    /// <summary>File descriptor for protos/HubApps.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this property first runs the static constructor, so a caller never sees the field
      // before it is assigned. If that constructor threw, every access here throws
      // TypeInitializationException instead of returning null.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned exactly once, in the static constructor below. Being private, no other code can
    /// replace it, so every caller of Descriptor shares the same instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The CLR runs this constructor at most once, on first use of the class, and blocks other
    /// threads until it finishes. Decoding and linking the descriptor therefore happens lazily and
    /// only once per application domain. A failure in either step leaves the class unusable for the
    /// rest of the process.
    /// </summary>
    static HubAppsReflection() {
      // string.Concat joins the fixed-width chunks into one Base64 string before decoding. A chunk
      // cannot be changed by hand, because the bytes must stay a valid serialized descriptor that
      // agrees with the CLR types listed below. A malformed chunk makes FromBase64String throw
      // FormatException, which surfaces as a type-initialization failure.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChRwcm90b3MvSHViQXBwcy5wcm90bxILaHViYXBpLmFwcHMirwQKE0RlcGxv",
            "eW1lbnRPcGVyYXRpb24SFAoMb3BlcmF0aW9uX2lkGAEgASgJEi4KBXN0YXRl",
            "GAIgASgOMh8uaHViYXBpLmFwcHMuT3BlcmF0aW9uU3RhdGVUeXBlEioKBmFj",
            "dGlvbhgDIAEoDjIaLmh1YmFwaS5hcHBzLk9wZXJhdGlvblR5cGUSFAoMcHJv",
            "ZHVjdF9jb2RlGAQgASgJEg8KB3VzZXJfaWQYBSABKAkSGwoTcGFyZW50X29w",
            "ZXJhdGlvbl9pZBgGIAEoCRIbChNwYXJlbnRfcHJvZHVjdF9jb2RlGAcgASgJ",
            "EhkKEWRvd25sb2FkX2ZhaWx1cmVzGAggASgNEhoKEmV4ZWN1dGlvbl9mYWls",
            "dXJlcxgJIAEoDRISCgpsYXN0X2Vycm9yGAogASgNEh4KFmxhc3RfZXJyb3Jf",
            "ZGVzY3JpcHRpb24YCyABKAkSKgoFZmxhZ3MYDCABKAsyGy5odWJhcGkuYXBw",
            "cy5PcGVyYXRpb25GbGFncxISCgpzdGFydF90aW1lGA0gASgJEhMKC3NlcXVl",
            "bmNlX2lkGA4gASgJEi0KBnN0YXR1cxgPIAEoCzIdLmh1YmFwaS5hcHBzLkRl",
            "cGxveW1lbnRTdGF0dXMSVgoacXVlcnlfZXhlY19kZWZlcnJhbF9wYXJhbXMY",
            "ECABKAsyMi5odWJhcGkuYXBwcy5EZXBsb3ltZW50UXVlcnlFeGVjRGVmZXJy",
            "YWxQYXJhbWV0ZXJzIqQBCiVEZXBsb3ltZW50UXVlcnlFeGVjRGVmZXJyYWxQ",
            "YXJhbWV0ZXJzEiAKGG5vdGlmaWNhdGlvbl9oZWFkZXJfdGV4dBgBIAEoCRIh",
            "Chlub3RpZmljYXRpb25fbWVzc2FnZV90ZXh0GAIgASgJEhsKE3JlbWFpbmlu",
            "Z19kZWZlcnJhbHMYAyABKA0SGQoRZGVmZXJyYWxfZGVhZGxpbmUYBCABKAki",
            "mwEKIURlcGxveW1lbnRRdWVyeUV4ZWNEZWZlcnJhbFN0YXR1cxIUCgxvcGVy",
            "YXRpb25faWQYASABKAkSFQoNc3RhdGVfdXBkYXRlZBgCIAEoCRIyCgVzdGF0",
            "ZRgDIAEoDjIjLmh1YmFwaS5hcHBzLlF1ZXJ5RXhlY0RlZmVycmFsU3RhdGUS",
            "FQoNc2NoZWR1bGVfZXhlYxgEIAEoCSLBBQoQRGVwbG95bWVudFN0YXR1cxI6",
            "ChBkZXBsb3ltZW50X3N0YXRlGAEgASgOMiAuaHViYXBpLmFwcHMuRGVwbG95",
            "bWVudFN0YXRlVHlwZRI9ChBvcGVyYXRpb25fcXVldWVkGAUgASgOMiEuaHVi",
            "YXBpLmFwcHMuT3BlcmF0aW9uUXVldWVkU3RhdGVIABI7Cg9maXJzdF9kZXRl",
            "Y3Rpb24YBiABKA4yIC5odWJhcGkuYXBwcy5GaXJzdERldGVjdGlvblN0YXRl",
            "SAASQQoScmVmZXJlbmNlX2NvdW50aW5nGAcgASgOMiMuaHViYXBpLmFwcHMu",
            "UmVmZXJlbmNlQ291bnRpbmdTdGF0ZUgAEksKF3JlcXVpcmVtZW50c19ldmFs",
            "dWF0aW9uGAggASgOMiguaHViYXBpLmFwcHMuUmVxdWlyZW1lbnRzRXZhbHVh",
            "dGlvblN0YXRlSAASNgoMZGVwZW5kZW5jaWVzGAkgASgOMh4uaHViYXBpLmFw",
            "cHMuRGVwZW5kZW5jaWVzU3RhdGVIABI5Cg5zYW5pdGl6ZV9jYWNoZRgKIAEo",
            "DjIfLmh1YmFwaS5hcHBzLlNhbml0aXplQ2FjaGVTdGF0ZUgAEi4KCGRvd25s",
            "b2FkGAsgASgOMhouaHViYXBpLmFwcHMuRG93bmxvYWRTdGF0ZUgAEjsKD3Ry",
            "YW5zZm9ybV9jYWNoZRgMIAEoDjIgLmh1YmFwaS5hcHBzLlRyYW5zZm9ybUNh",
            "Y2hlU3RhdGVIABI6CglleGVjdXRpb24YDSABKA4yJS5odWJhcGkuYXBwcy5E",
            "ZXBsb3ltZW50RXhlY3V0aW9uU3RhdGVIABI7Cg9maW5hbF9kZXRlY3Rpb24Y",
            "DiABKA4yIC5odWJhcGkuYXBwcy5GaW5hbERldGVjdGlvblN0YXRlSABCDAoK",
            "bGFzdF9zdGF0ZSKjAgoQRGVwbG95bWVudFJlc3VsdBIvCgtsYXN0X2FjdGlv",
            "bhgBIAEoDjIaLmh1YmFwaS5hcHBzLk9wZXJhdGlvblR5cGUSIAoYbGFzdF9w",
            "YXJlbnRfcHJvZHVjdF9jb2RlGAIgASgJEhIKCmxhc3RfZXJyb3IYAyABKA0S",
            "HgoWbGFzdF9lcnJvcl9kZXNjcmlwdGlvbhgEIAEoCRIZChFsYXN0X29wZXJh",
            "dGlvbl9pZBgFIAEoCRI5ChRsYXN0X29wZXJhdGlvbl9mbGFncxgGIAEoCzIb",
            "Lmh1YmFwaS5hcHBzLk9wZXJhdGlvbkZsYWdzEjIKC2xhc3Rfc3RhdHVzGA8g",
            "ASgLMh0uaHViYXBpLmFwcHMuRGVwbG95bWVudFN0YXR1cyK9BAoPQXBwbGlj",
            "YXRpb25EYXRhEhQKDHByb2R1Y3RfY29kZRgBIAEoCRIPCgd1c2VyX2lkGAIg",
            "ASgJEgwKBG5hbWUYAyABKAkSFAoMdXBncmFkZV9jb2RlGAQgASgJEg8KB3Zl",
            "cnNpb24YBSABKAkSFAoMaXNfaW5zdGFsbGVkGAYgASgIEhkKEWlzX3VzZXJf",
            "aW5zdGFsbGVkGAcgASgIEhkKEWlzX2Fzc3VtZV9tYW5hZ2VkGAggASgIEhQK",
            "DGRlcGVuZGVuY2llcxgKIAMoCRIXCg9yZWZlcmVuY2VfY291bnQYCyABKA0S",
            "HAoUcnVubmluZ19vcGVyYXRpb25faWQYDCABKAkSEwoLc2VxdWVuY2VfaWQY",
            "DSABKAkSMgoLbGFzdF9yZXN1bHQYDyABKAsyHS5odWJhcGkuYXBwcy5EZXBs",
            "b3ltZW50UmVzdWx0EhYKDmlzX3JlaW5zdGFsbGVkGBAgASgIEhsKE2lzX3Vz",
            "ZXJfdW5pbnN0YWxsZWQYESABKAgSHAoUaXNfYWRtaW5fdW5pbnN0YWxsZWQY",
            "EiABKAgSHgoWaXNfcGFydGlhbGx5X2luc3RhbGxlZBgTIAEoCBIsCgtwb2xp",
            "Y3lfaW5mbxgUIAEoCzIXLmh1YmFwaS5hcHBzLlBvbGljeURhdGESKgoMY29u",
            "dGVudF9pbmZvGBUgAygLMhQuaHViYXBpLmFwcHMuQ29udGVudBIfChdkZXBs",
            "b3ltZW50X3ZlcnNpb25fdXVpZBgWIAEoCSI8CgpQb2xpY3lEYXRhEi4KDHJl",
            "c3RhcnRfaW5mbxgBIAEoCzIYLmh1YmFwaS5hcHBzLlJlc3RhcnREYXRhIkEK",
            "C1Jlc3RhcnREYXRhEhMKC2RlbGF5X2FmdGVyGAEgASgJEh0KFXN5c3RlbV9w",
            "cm9tcHRfdGltZW91dBgCIAEoDSJyCgdDb250ZW50EhIKCmxvY2FsX25hbWUY",
            "ASABKAkSEwoLc2hhMjU2X2hhc2gYAiABKAkSEQoJZmlsZV9zaXplGAMgASgN",
            "EisKB3NvdXJjZXMYBCADKAsyGi5odWJhcGkuYXBwcy5Db250ZW50U291cmNl",
            "IkMKDUNvbnRlbnRTb3VyY2USJQoEdHlwZRgBIAEoDjIXLmh1YmFwaS5hcHBz",
            "LlNvdXJjZVR5cGUSCwoDdXJsGAIgASgJInEKDk9wZXJhdGlvbkZsYWdzEhAK",
            "CHJlcXVpcmVkGAEgASgIEhkKEWFzc3VtZV9tYW5hZ2VtZW50GAIgASgIEhoK",
            "EmhpZGVfbm90aWZpY2F0aW9ucxgDIAEoCBIWCg5pZ25vcmVfcmVib290cxgE",
            "IAEoCCKaAgoQRG93bmxvYWRQcm9ncmVzcxIUCgxvcGVyYXRpb25faWQYASAB",
            "KAkSEgoKY29udGVudF9pZBgCIAEoCRIUCgxwcm9kdWN0X2NvZGUYAyABKAkS",
            "DwoHdXNlcl9pZBgEIAEoCRIpCgVzdGF0ZRgFIAEoDjIaLmh1YmFwaS5hcHBz",
            "LkRvd25sb2FkU3RhdGUSGQoRZG93bmxvYWRfZmFpbHVyZXMYBiABKA0SGQoR",
            "Ynl0ZXNfdHJhbnNmZXJyZWQYByABKAQSEwoLYnl0ZXNfdG90YWwYCCABKAQS",
            "EwoLc2VxdWVuY2VfaWQYCSABKAkSKgoGc291cmNlGAogASgLMhouaHViYXBp",
            "LmFwcHMuQ29udGVudFNvdXJjZSKSAQoRUmVmcmVzaEFwcERldGFpbHMSDwoH",
            "dXNlcl9pZBgBIAEoCRIUCgxwcm9kdWN0X2NvZGUYAiABKAkSPAoOcmVmcmVz",
            "aF9yZWFzb24YAyABKA4yJC5odWJhcGkuYXBwcy5SZWZyZXNoQXBwRGV0YWls",
            "c1JlYXNvbhIYChByZXNwb25zZV90aW1lb3V0GAQgASgNIqACCgtFeEFwcFN0",
            "YXR1cxI2Cg9leGVjdXRpb25fc3RhdGUYASABKA4yHS5odWJhcGkuYXBwcy5F",
            "eEV4ZWN1dGlvblN0YXRlEhQKDHByb2R1Y3RfY29kZRgCIAEoCRIYChBhcHBs",
            "aWNhdGlvbl9uYW1lGAMgASgJEhcKD2RlcGxveW1lbnRfdHlwZRgEIAEoCRI4",
            "ChFkZXBsb3ltZW50X3N0YXR1cxgFIAEoCzIdLmh1YmFwaS5hcHBzLkRlcGxv",
            "eW1lbnRTdGF0dXMSLgoLcmVhc29uX2NvZGUYBiABKA4yGS5odWJhcGkuYXBw",
            "cy5FeFJlYXNvbkNvZGUSEwoLZGVzY3JpcHRpb24YByABKAkSEQoJdGltZXN0",
            "YW1wGAggASgJInEKDldvcmtmbG93U3RhdHVzEhUKDXdvcmtmbG93X3V1aWQY",
            "ASABKAkSFQoNd29ya2Zsb3dfbmFtZRgCIAEoCRIYChB3b3JrZmxvd192ZXJz",
            "aW9uGAMgASgJEhcKD3dvcmtmbG93X3N0YXR1cxgEIAEoCSLDAQoSV29ya2Zs",
            "b3dTdGVwU3RhdHVzEhUKDXdvcmtmbG93X3V1aWQYASABKAkSFQoNd29ya2Zs",
            "b3dfbmFtZRgCIAEoCRIYChB3b3JrZmxvd192ZXJzaW9uGAMgASgJEhEKCXN0",
            "ZXBfdXVpZBgEIAEoCRIRCglzdGVwX25hbWUYBSABKAkSEQoJc3RlcF90eXBl",
            "GAYgASgJEhcKD3N0ZXBfZGVmaW5pdGlvbhgHIAEoCRITCgtzdGVwX3N0YXR1",
            "cxgIIAEoCSKWAQoRQXBwSW5zdGFsbFJlcXVlc3QSFQoNd29ya2Zsb3dfdXVp",
            "ZBgBIAEoCRIRCglzdGVwX3V1aWQYAiABKAkSEAoIYXBwX3V1aWQYAyABKAkS",
            "GgoScGFja2FnZV9pZGVudGlmaWVyGAQgASgJEhQKDHByb2R1Y3RfY29kZRgF",
            "IAEoCRITCgthcHBfdmVyc2lvbhgGIAEoCSI2CgxEZXNpcmVkU3RhdGUSEQoJ",
            "ZHNtX3N0YXRlGAEgASgJEhMKC2RzbV9hY3Rpb25zGAIgASgJImYKC0FwcE1l",
            "dGFEYXRhEhAKCGFwcF91dWlkGAEgASgJEhoKEnBhY2thZ2VfaWRlbnRpZmll",
            "chgCIAEoCRIUCgxwcm9kdWN0X2NvZGUYAyABKAkSEwoLYXBwX3ZlcnNpb24Y",
            "BCABKAkiSgoITWV0YURhdGESMQoNYXBwX21ldGFfZGF0YRgBIAEoCzIYLmh1",
            "YmFwaS5hcHBzLkFwcE1ldGFEYXRhSABCCwoJbWV0YV9kYXRhIncKDUZldGNo",
            "TWV0YURhdGESCwoDdXJsGAEgASgJEhUKDWh0dHBfcmVzcG9uc2UYAiABKAkS",
            "GAoQdGltZV90b19jb21wbGV0ZRgDIAEoCRIoCgltZXRhX2RhdGEYBCADKAsy",
            "FS5odWJhcGkuYXBwcy5NZXRhRGF0YSLsAwoISHViQXVkaXQSEAoIZXZlbnRf",
            "aWQYASABKAkSLgoMZXZlbnRfc291cmNlGAIgASgOMhguaHViYXBpLmFwcHMu",
            "RXZlbnRTb3VyY2USEgoKZXZlbnRfdGltZRgDIAEoCRIWCg5jb3JyZWxhdGlv",
            "bl9pZBgEIAEoCRIRCgl1c2VyX3V1aWQYBSABKAkSNgoPd29ya2Zsb3dfc3Rh",
            "dHVzGAYgASgLMhsuaHViYXBpLmFwcHMuV29ya2Zsb3dTdGF0dXNIABI/ChR3",
            "b3JrZmxvd19zdGVwX3N0YXR1cxgHIAEoCzIfLmh1YmFwaS5hcHBzLldvcmtm",
            "bG93U3RlcFN0YXR1c0gAEjIKDWRlc2lyZWRfc3RhdGUYCCABKAsyGS5odWJh",
            "cGkuYXBwcy5EZXNpcmVkU3RhdGVIABI9ChNhcHBfaW5zdGFsbF9yZXF1ZXN0",
            "GAkgASgLMh4uaHViYXBpLmFwcHMuQXBwSW5zdGFsbFJlcXVlc3RIABI1Cg9m",
            "ZXRjaF9tZXRhX2RhdGEYCiABKAsyGi5odWJhcGkuYXBwcy5GZXRjaE1ldGFE",
            "YXRhSAASLgoKYXBwX3N0YXR1cxgLIAEoCzIYLmh1YmFwaS5hcHBzLkV4QXBw",
            "U3RhdHVzSABCDAoKZXZlbnRfZGF0YSp9Cg1PcGVyYXRpb25UeXBlEhcKE09Q",
            "RVJBVElPTl9UWVBFX05PTkUQABIaChZPUEVSQVRJT05fVFlQRV9JTlNUQUxM",
            "EAESHAoYT1BFUkFUSU9OX1RZUEVfVU5JTlNUQUxMEAISGQoVT1BFUkFUSU9O",
            "X1RZUEVfREVURUNUEAMq4wEKEk9wZXJhdGlvblN0YXRlVHlwZRIdChlPUEVS",
            "QVRJT05fU1RBVEVfVFlQRV9OT05FEAASIgoeT1BFUkFUSU9OX1NUQVRFX1RZ",
            "UEVfVU5TVEFSVEVEEAESIgoeT1BFUkFUSU9OX1NUQVRFX1RZUEVfU1VTUEVO",
            "REVEEAISIAocT1BFUkFUSU9OX1NUQVRFX1RZUEVfUlVOTklORxADEiAKHE9Q",
            "RVJBVElPTl9TVEFURV9UWVBFX0FCT1JURUQQBBIiCh5PUEVSQVRJT05fU1RB",
            "VEVfVFlQRV9DT01QTEVURUQQBSrDAQoTRGVwbG95bWVudFN0YXRlVHlwZRIe",
            "ChpERVBMT1lNRU5UX1NUQVRFX1RZUEVfTk9ORRAAEiAKHERFUExPWU1FTlRf",
            "U1RBVEVfVFlQRV9RVUVVRUQQARIgChxERVBMT1lNRU5UX1NUQVRFX1RZUEVf",
            "RkFJTEVEEAISIwofREVQTE9ZTUVOVF9TVEFURV9UWVBFX1NVQ0NFRURFRBAD",
            "EiMKH0RFUExPWU1FTlRfU1RBVEVfVFlQRV9TVVNQRU5ERUQQBCp7CgpTb3Vy",
            "Y2VUeXBlEhcKE1NPVVJDRV9UWVBFX1VOS05PV04QABIWChJTT1VSQ0VfVFlQ",
            "RV9QMlBfQkMQARITCg9TT1VSQ0VfVFlQRV9DRE4QAhISCg5TT1VSQ0VfVFlQ",
            "RV9BVxADEhMKD1NPVVJDRV9UWVBFX1AyUBAEKk4KF1JlZnJlc2hBcHBEZXRh",
            "aWxzUmVhc29uEjMKL1JFRlJFU0hfQVBQX0RFVEFJTFNfUkVBU09OX0RPV05M",
            "T0FEX1VSTF9FWFBJUkVEEAAqbQoUT3BlcmF0aW9uUXVldWVkU3RhdGUSJgoi",
            "T1BFUkFUSU9OX1FVRVVFRF9TVEFURV9OT1RfU1RBUlRFRBAAEi0KKU9QRVJB",
            "VElPTl9RVUVVRURfU1RBVEVfREVQTE9ZTUVOVF9BQk9SVEVEEAEqfwoTRmly",
            "c3REZXRlY3Rpb25TdGF0ZRIhCh1GSVJTVF9ERVRFQ1RJT05fU1RBVEVfU1RB",
            "UlRFRBAAEiAKHEZJUlNUX0RFVEVDVElPTl9TVEFURV9GQUlMRUQQARIjCh9G",
            "SVJTVF9ERVRFQ1RJT05fU1RBVEVfU1VDQ0VFREVEEAIqiwEKFlJlZmVyZW5j",
            "ZUNvdW50aW5nU3RhdGUSJAogUkVGRVJFTkNFX0NPVU5USU5HX1NUQVRFX1NU",
            "QVJURUQQABIjCh9SRUZFUkVOQ0VfQ09VTlRJTkdfU1RBVEVfRkFJTEVEEAES",
            "JgoiUkVGRVJFTkNFX0NPVU5USU5HX1NUQVRFX1NVQ0NFRURFRBACKp8BChtS",
            "ZXF1aXJlbWVudHNFdmFsdWF0aW9uU3RhdGUSKQolUkVRVUlSRU1FTlRTX0VW",
            "QUxVQVRJT05fU1RBVEVfU1RBUlRFRBAAEigKJFJFUVVJUkVNRU5UU19FVkFM",
            "VUFUSU9OX1NUQVRFX0ZBSUxFRBABEisKJ1JFUVVJUkVNRU5UU19FVkFMVUFU",
            "SU9OX1NUQVRFX1NVQ0NFRURFRBACKpoBChFEZXBlbmRlbmNpZXNTdGF0ZRIe",
            "ChpERVBFTkRFTkNJRVNfU1RBVEVfU1RBUlRFRBAAEh0KGURFUEVOREVOQ0lF",
            "U19TVEFURV9GQUlMRUQQARIgChxERVBFTkRFTkNJRVNfU1RBVEVfU1VDQ0VF",
            "REVEEAISJAogREVQRU5ERU5DSUVTX1NUQVRFX1BFTkRJTkdfUkVUUlkQAyp7",
            "ChJTYW5pdGl6ZUNhY2hlU3RhdGUSIAocU0FOSVRJWkVfQ0FDSEVfU1RBVEVf",
            "U1RBUlRFRBAAEh8KG1NBTklUSVpFX0NBQ0hFX1NUQVRFX0ZBSUxFRBABEiIK",
            "HlNBTklUSVpFX0NBQ0hFX1NUQVRFX1NVQ0NFRURFRBACKq4BCg1Eb3dubG9h",
            "ZFN0YXRlEh4KGkRPV05MT0FEX1NUQVRFX0RPV05MT0FESU5HEAASGQoVRE9X",
            "TkxPQURfU1RBVEVfRkFJTEVEEAESHAoYRE9XTkxPQURfU1RBVEVfU1VDQ0VF",
            "REVEEAISIAocRE9XTkxPQURfU1RBVEVfUEVORElOR19SRVRSWRADEiIKHkRP",
            "V05MT0FEX1NUQVRFX1BFTkRJTkdfTkVUV09SSxAEKn8KE1RyYW5zZm9ybUNh",
            "Y2hlU3RhdGUSIQodVFJBTlNGT1JNX0NBQ0hFX1NUQVRFX1NUQVJURUQQABIg",
            "ChxUUkFOU0ZPUk1fQ0FDSEVfU1RBVEVfRkFJTEVEEAESIwofVFJBTlNGT1JN",
            "X0NBQ0hFX1NUQVRFX1NVQ0NFRURFRBACKo0DChhEZXBsb3ltZW50RXhlY3V0",
            "aW9uU3RhdGUSJgoiREVQTE9ZTUVOVF9FWEVDVVRJT05fU1RBVEVfU1RBUlRF",
            "RBAAEiUKIURFUExPWU1FTlRfRVhFQ1VUSU9OX1NUQVRFX0ZBSUxFRBABEigK",
            "JERFUExPWU1FTlRfRVhFQ1VUSU9OX1NUQVRFX1NVQ0NFRURFRBACEiwKKERF",
            "UExPWU1FTlRfRVhFQ1VUSU9OX1NUQVRFX1BFTkRJTkdfUkVUUlkQAxIzCi9E",
            "RVBMT1lNRU5UX0VYRUNVVElPTl9TVEFURV9QRU5ESU5HX1VTRVJfU0VTU0lP",
            "ThAEEi0KKURFUExPWU1FTlRfRVhFQ1VUSU9OX1NUQVRFX1BFTkRJTkdfUkVC",
            "T09UEAUSMgouREVQTE9ZTUVOVF9FWEVDVVRJT05fU1RBVEVfREVQTE9ZTUVO",
            "VF9ERUZFUlJFRBAGEjIKLkRFUExPWU1FTlRfRVhFQ1VUSU9OX1NUQVRFX1FV",
            "RVJZX0VYRUNfREVGRVJSQUwQByp/ChNGaW5hbERldGVjdGlvblN0YXRlEiEK",
            "HUZJTkFMX0RFVEVDVElPTl9TVEFURV9TVEFSVEVEEAASIAocRklOQUxfREVU",
            "RUNUSU9OX1NUQVRFX0ZBSUxFRBABEiMKH0ZJTkFMX0RFVEVDVElPTl9TVEFU",
            "RV9TVUNDRUVERUQQAiqwAQoWUXVlcnlFeGVjRGVmZXJyYWxTdGF0ZRIkCiBR",
            "VUVSWV9FWEVDX0RFRkVSUkFMX1NUQVRFX0lHTk9SRRAAEiUKIVFVRVJZX0VY",
            "RUNfREVGRVJSQUxfU1RBVEVfSU5TVEFMTBABEiMKH1FVRVJZX0VYRUNfREVG",
            "RVJSQUxfU1RBVEVfREVGRVIQAhIkCiBRVUVSWV9FWEVDX0RFRkVSUkFMX1NU",
            "QVRFX0NBTkNFTBADKrUBChBFeEV4ZWN1dGlvblN0YXRlEhsKF0VYX0VYRUNV",
            "VElPTl9TVEFURV9OT05FEAASHAoYRVhfRVhFQ1VUSU9OX1NUQVRFX0JFR0lO",
            "EAESIQodRVhfRVhFQ1VUSU9OX1NUQVRFX1RSQU5TSVRJT04QAhInCiNFWF9F",
            "WEVDVVRJT05fU1RBVEVfRklOQUxfVFJBTlNJVElPThADEhoKFkVYX0VYRUNV",
            "VElPTl9TVEFURV9FTkQQBCqeCAoMRXhSZWFzb25Db2RlEhcKE0VYX1JFQVNP",
            "Tl9DT0RFX05PTkUQABIiCh5FWF9SRUFTT05fQ09ERV9GSVJTVF9ERVRFQ1RJ",
            "T04QARIpCiVFWF9SRUFTT05fQ09ERV9GSVJTVF9ERVRFQ1RJT05fU0NSSVBU",
            "EAISKwonRVhfUkVBU09OX0NPREVfRklSU1RfREVURUNUSU9OX0NSSVRFUklB",
            "EAMSKAokRVhfUkVBU09OX0NPREVfQ0hFQ0tfUkVGRVJFTkNFX0NPVU5UEAQS",
            "HgoaRVhfUkVBU09OX0NPREVfRUxJR0lCSUxJVFkQBRIiCh5FWF9SRUFTT05f",
            "Q09ERV9FTElHSUJJTElUWV9SQU0QBhImCiJFWF9SRUFTT05fQ09ERV9FTElH",
            "SUJJTElUWV9CQVRURVJZEAcSIwofRVhfUkVBU09OX0NPREVfRUxJR0lCSUxJ",
            "VFlfRElTSxAIEioKJkVYX1JFQVNPTl9DT0RFX0VMSUdJQklMSVRZX0NPTlRJ",
            "TkdFTkNZEAkSGwoXRVhfUkVBU09OX0NPREVfRE9XTkxPQUQQChIgChxFWF9S",
            "RUFTT05fQ09ERV9ET1dOTE9BRF9CSVRTEAsSJAogRVhfUkVBU09OX0NPREVf",
            "RE9XTkxPQURfQURBUFRJVkEQDBIhCh1FWF9SRUFTT05fQ09ERV9ET1dOTE9B",
            "RF9OT01BRBANEiEKHUVYX1JFQVNPTl9DT0RFX1NBTklUSVpFX0NBQ0hFEA4S",
            "IgoeRVhfUkVBU09OX0NPREVfVFJBTlNGT1JNX0NBQ0hFEA8SFwoTRVhfUkVB",
            "U09OX0NPREVfRVhFQxAQEiEKHUVYX1JFQVNPTl9DT0RFX0VYRUNfVElNRURf",
            "T1VUEBESIAocRVhfUkVBU09OX0NPREVfRVhFQ19ERUZFUlJFRBASEiQKIEVY",
            "X1JFQVNPTl9DT0RFX0VYRUNfVUVNX0RFRkVSUkVEEBMSHgoaRVhfUkVBU09O",
            "X0NPREVfRVhFQ19SRUJPT1QQFBInCiNFWF9SRUFTT05fQ09ERV9FWEVDX01T",
            "SV9BTFJFQURZX1JVThAVEioKJkVYX1JFQVNPTl9DT0RFX0VYRUNfRVhJVF9D",
            "T0RFX01JU01BVENIEBYSKQolRVhfUkVBU09OX0NPREVfRVhFQ19FWElUX0NP",
            "REVfSUdOT1JFRBAXEiMKH0VYX1JFQVNPTl9DT0RFX0VYRUNfT1RIRVJfRVJS",
            "T1IQGBIiCh5FWF9SRUFTT05fQ09ERV9GSU5BTF9ERVRFQ1RJT04QGRIpCiVF",
            "WF9SRUFTT05fQ09ERV9GSU5BTF9ERVRFQ1RJT05fU0NSSVBUEBoSKwonRVhf",
            "UkVBU09OX0NPREVfRklOQUxfREVURUNUSU9OX0NSSVRFUklBEBsqQAoLRXZl",
            "bnRTb3VyY2USCwoHRVZUX0RTTRAAEgsKB0VWVF9IVUIQARILCgdFVlRfU0ZE",
            "EAISCgoGRVZUX1dGEANCH6oCHFdvcmtzcGFjZU9uZS5IdWIuSHViQXBpLkFw",
            "cHNiBnByb3RvMw=="));
      // The empty dependency array means the descriptor links against no other proto file. The 19
      // enum types and 22 message infos are matched to the descriptor's enums and messages by
      // position, so reordering either list breaks the pairing. Each message info gives its type,
      // its static Parser and its property names. DeploymentStatus, MetaData and HubAudit also
      // name their oneof groups: LastState, MetaData and EventData. "WorkflowStatus_" carries an
      // underscore because a C# member cannot share its enclosing class's name.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::EvviNo.Hub.HubApi.Apps.OperationType), typeof(global::EvviNo.Hub.HubApi.Apps.OperationStateType), typeof(global::EvviNo.Hub.HubApi.Apps.DeploymentStateType), typeof(global::EvviNo.Hub.HubApi.Apps.SourceType), typeof(global::EvviNo.Hub.HubApi.Apps.RefreshAppDetailsReason), typeof(global::EvviNo.Hub.HubApi.Apps.OperationQueuedState), typeof(global::EvviNo.Hub.HubApi.Apps.FirstDetectionState), typeof(global::EvviNo.Hub.HubApi.Apps.ReferenceCountingState), typeof(global::EvviNo.Hub.HubApi.Apps.RequirementsEvaluationState), typeof(global::EvviNo.Hub.HubApi.Apps.DependenciesState), typeof(global::EvviNo.Hub.HubApi.Apps.SanitizeCacheState), typeof(global::EvviNo.Hub.HubApi.Apps.DownloadState), typeof(global::EvviNo.Hub.HubApi.Apps.TransformCacheState), typeof(global::EvviNo.Hub.HubApi.Apps.DeploymentExecutionState), typeof(global::EvviNo.Hub.HubApi.Apps.FinalDetectionState), typeof(global::EvviNo.Hub.HubApi.Apps.QueryExecDeferralState), typeof(global::EvviNo.Hub.HubApi.Apps.ExExecutionState), typeof(global::EvviNo.Hub.HubApi.Apps.ExReasonCode), typeof(global::EvviNo.Hub.HubApi.Apps.EventSource), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.DeploymentOperation), global::EvviNo.Hub.HubApi.Apps.DeploymentOperation.Parser, new[]{ "OperationId", "State", "Action", "ProductCode", "UserId", "ParentOperationId", "ParentProductCode", "DownloadFailures", "ExecutionFailures", "LastError", "LastErrorDescription", "Flags", "StartTime", "SequenceId", "Status", "QueryExecDeferralParams" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.DeploymentQueryExecDeferralParameters), global::EvviNo.Hub.HubApi.Apps.DeploymentQueryExecDeferralParameters.Parser, new[]{ "NotificationHeaderText", "NotificationMessageText", "RemainingDeferrals", "DeferralDeadline" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.DeploymentQueryExecDeferralStatus), global::EvviNo.Hub.HubApi.Apps.DeploymentQueryExecDeferralStatus.Parser, new[]{ "OperationId", "StateUpdated", "State", "ScheduleExec" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.DeploymentStatus), global::EvviNo.Hub.HubApi.Apps.DeploymentStatus.Parser, new[]{ "DeploymentState", "OperationQueued", "FirstDetection", "ReferenceCounting", "RequirementsEvaluation", "Dependencies", "SanitizeCache", "Download", "TransformCache", "Execution", "FinalDetection" }, new[]{ "LastState" }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.DeploymentResult), global::EvviNo.Hub.HubApi.Apps.DeploymentResult.Parser, new[]{ "LastAction", "LastParentProductCode", "LastError", "LastErrorDescription", "LastOperationId", "LastOperationFlags", "LastStatus" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.ApplicationData), global::EvviNo.Hub.HubApi.Apps.ApplicationData.Parser, new[]{ "ProductCode", "UserId", "Name", "UpgradeCode", "Version", "IsInstalled", "IsUserInstalled", "IsAssumeManaged", "Dependencies", "ReferenceCount", "RunningOperationId", "SequenceId", "LastResult", "IsReinstalled", "IsUserUninstalled", "IsAdminUninstalled", "IsPartiallyInstalled", "PolicyInfo", "ContentInfo", "DeploymentVersionUuid" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.PolicyData), global::EvviNo.Hub.HubApi.Apps.PolicyData.Parser, new[]{ "RestartInfo" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.RestartData), global::EvviNo.Hub.HubApi.Apps.RestartData.Parser, new[]{ "DelayAfter", "SystemPromptTimeout" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.Content), global::EvviNo.Hub.HubApi.Apps.Content.Parser, new[]{ "LocalName", "Sha256Hash", "FileSize", "Sources" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.ContentSource), global::EvviNo.Hub.HubApi.Apps.ContentSource.Parser, new[]{ "Type", "Url" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.OperationFlags), global::EvviNo.Hub.HubApi.Apps.OperationFlags.Parser, new[]{ "Required", "AssumeManagement", "HideNotifications", "IgnoreReboots" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.DownloadProgress), global::EvviNo.Hub.HubApi.Apps.DownloadProgress.Parser, new[]{ "OperationId", "ContentId", "ProductCode", "UserId", "State", "DownloadFailures", "BytesTransferred", "BytesTotal", "SequenceId", "Source" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.RefreshAppDetails), global::EvviNo.Hub.HubApi.Apps.RefreshAppDetails.Parser, new[]{ "UserId", "ProductCode", "RefreshReason", "ResponseTimeout" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.ExAppStatus), global::EvviNo.Hub.HubApi.Apps.ExAppStatus.Parser, new[]{ "ExecutionState", "ProductCode", "ApplicationName", "DeploymentType", "DeploymentStatus", "ReasonCode", "Description", "Timestamp" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.WorkflowStatus), global::EvviNo.Hub.HubApi.Apps.WorkflowStatus.Parser, new[]{ "WorkflowUuid", "WorkflowName", "WorkflowVersion", "WorkflowStatus_" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.WorkflowStepStatus), global::EvviNo.Hub.HubApi.Apps.WorkflowStepStatus.Parser, new[]{ "WorkflowUuid", "WorkflowName", "WorkflowVersion", "StepUuid", "StepName", "StepType", "StepDefinition", "StepStatus" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.AppInstallRequest), global::EvviNo.Hub.HubApi.Apps.AppInstallRequest.Parser, new[]{ "WorkflowUuid", "StepUuid", "AppUuid", "PackageIdentifier", "ProductCode", "AppVersion" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.DesiredState), global::EvviNo.Hub.HubApi.Apps.DesiredState.Parser, new[]{ "DsmState", "DsmActions" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.AppMetaData), global::EvviNo.Hub.HubApi.Apps.AppMetaData.Parser, new[]{ "AppUuid", "PackageIdentifier", "ProductCode", "AppVersion" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.MetaData), global::EvviNo.Hub.HubApi.Apps.MetaData.Parser, new[]{ "AppMetaData" }, new[]{ "MetaData" }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.FetchMetaData), global::EvviNo.Hub.HubApi.Apps.FetchMetaData.Parser, new[]{ "Url", "HttpResponse", "TimeToComplete", "MetaData" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.Apps.HubAudit), global::EvviNo.Hub.HubApi.Apps.HubAudit.Parser, new[]{ "EventId", "EventSource", "EventTime", "CorrelationId", "UserUuid", "WorkflowStatus", "WorkflowStepStatus", "DesiredState", "AppInstallRequest", "FetchMetaData", "AppStatus" }, new[]{ "EventData" }, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
