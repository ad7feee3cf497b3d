#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace TunnelGrpc {

  /// <summary>Holder for reflection information generated from api.proto</summary>
  public static class ApiReflection {

    #region Descriptor
    /// <summary>
    /// Backing store for the descriptor, assigned only by the static constructor. Because the
    /// runtime finishes that constructor before any static member is used, readers see the built
    /// descriptor. If decoding or building throws, the type initializer fails, and every later
    /// access to this class throws TypeInitializationException instead of returning null.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Public, read-only entry point to the descriptor. There is no setter, so no caller can swap
    /// the instance. Each message and enum registered below can be reached from here by the same
    /// position it holds in the serialized data.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the same instance on every call and needs no lock, since static construction is
      // serialized by the runtime and the field is never written again.
      get { return descriptor; }
    }

    /// <summary>
    /// Runs exactly once per application domain, on first use of the class. Because the class
    /// declares an explicit static constructor, the runtime runs it at that first access rather
    /// than at an earlier, unspecified time. All the decoding and registration work therefore
    /// happens lazily, on whatever thread first touches Descriptor.
    /// </summary>
    static ApiReflection() {
      // string.Concat joins the fragments in order into one Base64 string, and FromBase64String
      // turns it into the serialized descriptor bytes. The fragments only have meaning as one
      // whole, so reordering, trimming or editing any of them changes or corrupts the bytes. A
      // result with illegal characters or a bad length makes FromBase64String throw
      // FormatException, which then fails the whole type initializer.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CglhcGkucHJvdG8SB1R1bkdycGMiIwoMVHJhZmZpY1J1bGVzEhMKC3htbF9w",
            "YXlsb2FkGAEgASgJIjUKDFByb2ZpbGVOYW1lcxINCgVuYW1lcxgBIAMoCRIW",
            "Cg5hY3RpdmVfcHJvZmlsZRgCIAEoCSKPAQoVRW5yb2xsZWREZXZpY2VEZXRh",
            "aWxzEhkKEWVucm9sbG1lbnRfc2VydmVyGAEgASgJEhAKCGdyb3VwX2lkGAIg",
            "ASgJEhwKFGRldmljZV9zZXJpYWxfbnVtYmVyGAMgASgJEhEKCXVzZXJfbmFt",
            "ZRgEIAEoCRIYChBsYXN0X3VwZGF0ZV90aW1lGAUgASgDInMKEkVucm9sbG1l",
            "bnRTZXR0aW5ncxISCgpzZXJ2ZXJfdXJsGAEgASgJEhAKCGdyb3VwX2lkGAIg",
            "ASgJEhAKCGVtYWlsX2lkGAMgASgJEhMKC2RldmljZV91ZGlkGAQgASgJEhAK",
            "CHNldHRpbmdzGAUgASgJIkMKGFByb2Nlc3NIbWFjVG9rZW5SZXNwb25zZRIP",
            "CgdzdWNjZXNzGAEgASgIEhYKDnN0YXR1c19tZXNzYWdlGAIgASgJIigKEUV4",
            "cG9ydFBhdGhSZXF1ZXN0EhMKC2V4cG9ydF9wYXRoGAEgASgJIjYKClppcFJl",
            "cXVlc3QSEwoLc291cmNlX3BhdGgYASABKAkSEwoLZXhwb3J0X3BhdGgYAiAB",
            "KAkiBwoFRW1wdHkiGgoJQm9vbFZhbHVlEg0KBXZhbHVlGAEgASgIIhwKC1N0",
            "cmluZ1ZhbHVlEg0KBXZhbHVlGAEgASgJIhkKCEludFZhbHVlEg0KBXZhbHVl",
            "GAEgASgFIh0KCERhdGVUaW1lEhEKCXRpbWVzdGFtcBgBIAEoAyJcChJSZWNl",
            "bnRBY3Rpdml0eUl0ZW0SDAoEdGltZRgBIAEoCRITCgthcHBsaWNhdGlvbhgC",
            "IAEoCRIOCgZ0dW5uZWwYAyABKAkSEwoLZGVzdGluYXRpb24YBCABKAkiPAoO",
            "UmVjZW50QWN0aXZpdHkSKgoFaXRlbXMYASADKAsyGy5UdW5HcnBjLlJlY2Vu",
            "dEFjdGl2aXR5SXRlbSI0ChBWcG5TdGF0ZVJlc3BvbnNlEiAKBXN0YXRlGAEg",
            "ASgOMhEuVHVuR3JwYy5WcG5TdGF0ZSJPCh1WcG5EaXNjb25uZWN0ZWRSZWFz",
            "b25SZXNwb25zZRIuCgZyZWFzb24YASABKA4yHi5UdW5HcnBjLlZwbkRpc2Nv",
            "bm5lY3RlZFJlYXNvbiI0ChBMb2dMZXZlbFJlc3BvbnNlEiAKBWxldmVsGAEg",
            "ASgOMhEuVHVuR3JwYy5Mb2dMZXZlbCIzCg9Mb2dMZXZlbFJlcXVlc3QSIAoF",
            "bGV2ZWwYASABKA4yES5UdW5HcnBjLkxvZ0xldmVsIkQKGEtlcm5lbFRyYWNl",
            "U3RhdGVSZXNwb25zZRIoCgVzdGF0ZRgBIAEoDjIZLlR1bkdycGMuS2VybmVs",
            "VHJhY2VTdGF0ZSI6ChNUdW5uZWxTdGF0ZVJlc3BvbnNlEiMKBXN0YXRlGAEg",
            "ASgOMhQuVHVuR3JwYy5UdW5uZWxTdGF0ZSJHChlQcm9maWxlQ29uZlN0YXR1",
            "c1Jlc3BvbnNlEioKBnN0YXR1cxgBIAEoDjIaLlR1bkdycGMuUHJvZmlsZUNv",
            "bmZTdGF0dXMiRgoZVHVubmVsQ29uZmlnU3RhdGVSZXNwb25zZRIpCgVzdGF0",
            "ZRgBIAEoDjIaLlR1bkdycGMuVHVubmVsQ29uZmlnU3RhdGUqRwoIVnBuU3Rh",
            "dGUSEQoNVlBOX0NPTk5FQ1RFRBAAEhIKDlZQTl9DT05ORUNUSU5HEAESFAoQ",
            "VlBOX0RJU0NPTk5FQ1RFRBACKu4EChVWcG5EaXNjb25uZWN0ZWRSZWFzb24S",
            "FwoTVlBOX0lETEVfTk9fVFJBRkZJQxAAEhkKFVZQTl9TRVJWRVJfRE5TX0ZB",
            "SUxFRBABEhwKGFZQTl9TRVJWRVJfTk9UX1JFQUNIQUJMRRACEh0KGVZQTl9T",
            "U0xfSEFORFNIQUtFX0ZBSUxVUkUQAxIbChdWUE5fQ09ORklHX0ZFVENIX0ZB",
            "SUxFRBAEEh4KGlZQTl9BTExPV0xJU1RfQ0hFQ0tfRkFJTEVEEAUSJAogTVVM",
            "VElfQVVUSF9GQUlMVVJFX0FEQVBUSVZFX0FVVEgQBhIiCh5NVUxUSV9BVVRI",
            "X0ZBSUxVUkVfTk9UX01BTkFHRUQQBxIeChpNVUxUSV9BVVRIX0ZBSUxVUkVf",
            "QkxPQ0tFRBAIEiMKH01VTFRJX0FVVEhfRkFJTFVSRV9DRVJUX1JFVk9LRUQQ",
            "CRIhCh1NVUxUSV9BVVRIX0ZBSUxVUkVfQVBJX0ZBSUxFRBAKEhwKGFZQTl9E",
            "RVZJQ0VfTk9UX0NPTVBMSUFOVBALEiQKIFZQTl9DT05ORUNURURfVE9fVFJV",
            "U1RFRF9ORVRXT1JLEAwSFwoTVlBOX1RVTk5FTF9ESVNBQkxFRBANEikKJVZQ",
            "Tl9UVU5ORUxfU1lTVEVNX1NFUlZJQ0VfTk9UX1JVTk5JTkcQDhIpCiVWUE5f",
            "VFVOTkVMX0RSSVZFUl9TRVJWSUNFX05PVF9SVU5OSU5HEA8SKAokVlBOX1RV",
            "Tk5FTF9ESVNDT05ORUNUX1JFQVNPTl9VTktOT1dOEBASGAoUVlBOX1NBTUxf",
            "QVVUSF9GQUlMRUQQESqrAQoITG9nTGV2ZWwSEAoMTE9HX0xWTF9OT05FEAAS",
            "EQoNTE9HX0xWTF9FUlJPUhABEhMKD0xPR19MVkxfV0FSTklORxACEhAKDExP",
            "R19MVkxfSU5GTxADEhEKDUxPR19MVkxfREVCVUcQBBIRCg1MT0dfTFZMX1RS",
            "QUNFEAUSEAoMTE9HX0xWTF9EVU1QEAYSGwoOTE9HX0xWTF9BTFdBWVMQ////",
            "////////ASqHAQoLVHVubmVsU3RhdGUSCwoHRU5BQkxFRBAAEgwKCERJU0FC",
            "TEVEEAESCQoFRVJST1IQAhIXChNFTkFCTEVEX1RPX0RJU0FCTEVEEAMSFwoT",
            "RElTQUJMRURfVE9fRU5BQkxFRBAEEhIKDkNPTkZJR19DSEFOR0VEEAUSDAoI",
            "Tk9DSEFOR0UQBio2ChBLZXJuZWxUcmFjZVN0YXRlEiIKHktFUk5FTF9UUkFD",
            "RV9TVEFURV9VTlNQRUNJRklFRBAAKvcBChFQcm9maWxlQ29uZlN0YXR1cxIL",
            "CgdTVUNDRVNTEAASDgoKRFRSX0FCU0VOVBABEg0KCURUUl9FTVBUWRACEg8K",
            "C0RUUl9JTlZBTElEEAQSDQoJVENfQUJTRU5UEAgSDgoKVENfSU5WQUxJRBAQ",
            "EhYKEkNMSUVOVF9DRVJUX0FCU0VOVBAgEhYKElNFUlZFUl9DRVJUX0FCU0VO",
            "VBBAEh4KGVNFUlZFUl9JTlZBTElEX0NFUlRfQ0hBSU4QgAESEwoOSU5URVJO",
            "QUxfRVJST1IQgAISIQocU0VSVkVSX0NFUlRfQ1VTVE9NX1NOX0FCU0VOVBCg",
            "Air3AwoRVHVubmVsQ29uZmlnU3RhdGUSHgoaVlBOX0NPTkZJR19OT1RfSU5J",
            "VElBTElaRUQQABIaChZWUE5fQ09ORklHX1NFTkRfQkVBQ09OEAESHAoYVlBO",
            "X0NPTkZJR19CRUFDT05fRkFJTEVEEAMSIQodVlBOX0NPTkZJR19TVEFSVF9D",
            "T05GSUdfRkVUQ0gQBBIfChtWUE5fRkVUQ0hfRFRSX0NPTkZJR19GQUlMRUQQ",
            "BhIXChNWUE5fU1RBUlRfRkVUQ0hfT1RQEAcSGAoUVlBOX0ZFVENIX09UUF9G",
            "QUlMRUQQCBIhCh1WUE5fU1RBUlRfRkVUQ0hfU0NFUF9NRVRBREFUQRAJEiIK",
            "HlZQTl9GRVRDSF9TQ0VQX01FVEFEQVRBX0ZBSUxFRBAQEh0KGVZQTl9TVEFS",
            "VF9TQ0VQX0VOUk9MTE1FTlQQERIcChhWUE5fU1RBUlRfU0NFUF9FTlJPTExJ",
            "TkcQEhIeChpWUE5fU0NFUF9FTlJPTExNRU5UX1NDQ0VTUxATEh4KGlZQTl9T",
            "Q0VQX0VOUk9MTE1FTlRfRkFJTEVEEBQSGgoWVlBOX0NPTkZJR19JTl9QUk9H",
            "UkVTUxAVEhoKFlZQTl9DT05GSUdfU1VDQ0VTU19BTEwQFhIVChFWUE5fQ09O",
            "RklHX0ZBSUxFRBAXMpMYCgZUdW5BcGkSQQoSR2V0Q29ubmVjdGlvblN0YXRl",
            "Eg4uVHVuR3JwYy5FbXB0eRoZLlR1bkdycGMuVnBuU3RhdGVSZXNwb25zZSIA",
            "Ek8KE0dldERpc2Nvbm5lY3RSZWFzb24SDi5UdW5HcnBjLkVtcHR5GiYuVHVu",
            "R3JwYy5WcG5EaXNjb25uZWN0ZWRSZWFzb25SZXNwb25zZSIAEjoKC0dldExv",
            "Z0xldmVsEg4uVHVuR3JwYy5FbXB0eRoZLlR1bkdycGMuTG9nTGV2ZWxSZXNw",
            "b25zZSIAEkMKEVNldFR1bm5lbExvZ0xldmVsEhguVHVuR3JwYy5Mb2dMZXZl",
            "bFJlcXVlc3QaEi5UdW5HcnBjLkJvb2xWYWx1ZSIAElAKFlN0YXJ0U3RvcEtl",
            "cm5lbFRyYWNpbmcSES5UdW5HcnBjLkludFZhbHVlGiEuVHVuR3JwYy5LZXJu",
            "ZWxUcmFjZVN0YXRlUmVzcG9uc2UiABJRChpHZXRLZXJuZWxUcmFjZVNlc3Np",
            "b25TdGF0ZRIOLlR1bkdycGMuRW1wdHkaIS5UdW5HcnBjLktlcm5lbFRyYWNl",
            "U3RhdGVSZXNwb25zZSIAEkEKDFRvZ2dsZVR1bm5lbBIRLlR1bkdycGMuSW50",
            "VmFsdWUaHC5UdW5HcnBjLlR1bm5lbFN0YXRlUmVzcG9uc2UiABJACg5HZXRU",
            "dW5uZWxTdGF0ZRIOLlR1bkdycGMuRW1wdHkaHC5UdW5HcnBjLlR1bm5lbFN0",
            "YXRlUmVzcG9uc2UiABI+ChZHZXRTQU1MUmVkaXJlY3RVUkxGbGFnEg4uVHVu",
            "R3JwYy5FbXB0eRoSLlR1bkdycGMuQm9vbFZhbHVlIgASPAoSR2V0U0FNTFJl",
            "ZGlyZWN0VVJMEg4uVHVuR3JwYy5FbXB0eRoULlR1bkdycGMuU3RyaW5nVmFs",
            "dWUiABJGCh5SZXNldFNBTUxSZWRpcmVjdFVSTGFuZFVSTEZsYWcSDi5UdW5H",
            "cnBjLkVtcHR5GhIuVHVuR3JwYy5Cb29sVmFsdWUiABJBChNTZW5kTUZBRGF0",
            "YXRvU2VydmVyEhQuVHVuR3JwYy5TdHJpbmdWYWx1ZRoSLlR1bkdycGMuQm9v",
            "bFZhbHVlIgASNwoPUmFwaWREdHJFbmFibGVkEg4uVHVuR3JwYy5FbXB0eRoS",
            "LlR1bkdycGMuQm9vbFZhbHVlIgASNQoNT25TYW1sVUlFcnJvchIOLlR1bkdy",
            "cGMuRW1wdHkaEi5UdW5HcnBjLkJvb2xWYWx1ZSIAEj4KFkdldEtlcm5lbFRy",
            "YWNpbmdDb25maWcSDi5UdW5HcnBjLkVtcHR5GhIuVHVuR3JwYy5Cb29sVmFs",
            "dWUiABI9ChVHZXRUb2dnbGVUdW5uZWxDb25maWcSDi5UdW5HcnBjLkVtcHR5",
            "GhIuVHVuR3JwYy5Cb29sVmFsdWUiABI/ChdHZXRIaWRlQWNjZXNzUGFuZUNv",
            "bmZpZxIOLlR1bkdycGMuRW1wdHkaEi5UdW5HcnBjLkJvb2xWYWx1ZSIAElkK",
            "IVZhbGlkYXRlRGV2aWNlQ29uZmlndXJhdGlvblN0YXR1cxIOLlR1bkdycGMu",
            "RW1wdHkaIi5UdW5HcnBjLlByb2ZpbGVDb25mU3RhdHVzUmVzcG9uc2UiABJA",
            "ChVHZXREZXZpY2VUcmFmZmljUnVsZXMSDi5UdW5HcnBjLkVtcHR5GhUuVHVu",
            "R3JwYy5UcmFmZmljUnVsZXMiABJEChZCeXBhc3NDYXB0aXZlUG9ydGFsVXJs",
            "EhQuVHVuR3JwYy5TdHJpbmdWYWx1ZRoSLlR1bkdycGMuQm9vbFZhbHVlIgAS",
            "RwofSXNDYXB0aXZlUG9ydGFsRGV0ZWN0aW9uRW5hYmxlZBIOLlR1bkdycGMu",
            "RW1wdHkaEi5UdW5HcnBjLkJvb2xWYWx1ZSIAElcKL1JlbW92ZUNhcHRpdmVQ",
            "b3J0YWxSZWRpcmVjdFVybEluRXhjbHVkZUZRRE5MaXN0Eg4uVHVuR3JwYy5F",
            "bXB0eRoSLlR1bkdycGMuQm9vbFZhbHVlIgASQgoXR2V0UHJvZmlsZUZyaWVu",
            "ZGx5TmFtZXMSDi5UdW5HcnBjLkVtcHR5GhUuVHVuR3JwYy5Qcm9maWxlTmFt",
            "ZXMiABI+ChBTZXRBY3RpdmVQcm9maWxlEhQuVHVuR3JwYy5TdHJpbmdWYWx1",
            "ZRoSLlR1bkdycGMuQm9vbFZhbHVlIgASRgoYR2V0SXNBcHBJbnN0YWxsZWRm",
            "cm9tUEZOEhQuVHVuR3JwYy5TdHJpbmdWYWx1ZRoSLlR1bkdycGMuQm9vbFZh",
            "bHVlIgASSwoWU2F2ZUVucm9sbG1lbnRTZXR0aW5ncxIbLlR1bkdycGMuRW5y",
            "b2xsbWVudFNldHRpbmdzGhIuVHVuR3JwYy5Cb29sVmFsdWUiABI+ChNTZXRF",
            "bnJvbGxtZW50U3RhdHVzEhEuVHVuR3JwYy5JbnRWYWx1ZRoSLlR1bkdycGMu",
            "Qm9vbFZhbHVlIgASTAoYR2V0RW5yb2xsZWREZXZpY2VEZXRhaWxzEg4uVHVu",
            "R3JwYy5FbXB0eRoeLlR1bkdycGMuRW5yb2xsZWREZXZpY2VEZXRhaWxzIgAS",
            "OwoTR2V0RW5yb2xsbWVudFN0YXR1cxIOLlR1bkdycGMuRW1wdHkaEi5UdW5H",
            "cnBjLkJvb2xWYWx1ZSIAEkcKEFByb2Nlc3NIbWFjVG9rZW4SDi5UdW5HcnBj",
            "LkVtcHR5GiEuVHVuR3JwYy5Qcm9jZXNzSG1hY1Rva2VuUmVzcG9uc2UiABI5",
            "Cg5VbmVucm9sbERldmljZRIRLlR1bkdycGMuSW50VmFsdWUaEi5UdW5HcnBj",
            "LkJvb2xWYWx1ZSIAEkYKDkdldENvbmZpZ1N0YXRlEg4uVHVuR3JwYy5FbXB0",
            "eRoiLlR1bkdycGMuVHVubmVsQ29uZmlnU3RhdGVSZXNwb25zZSIAEjcKDUdl",
            "dENvbmZpZ01vZGUSDi5UdW5HcnBjLkVtcHR5GhQuVHVuR3JwYy5TdHJpbmdW",
            "YWx1ZSIAEjwKEkdldFR1bm5lbFNlcnZlclVybBIOLlR1bkdycGMuRW1wdHka",
            "FC5UdW5HcnBjLlN0cmluZ1ZhbHVlIgASNwoNR2V0RGV2aWNlVWRpZBIOLlR1",
            "bkdycGMuRW1wdHkaFC5UdW5HcnBjLlN0cmluZ1ZhbHVlIgASPAoUSXNVc2Vy",
            "UHJvZmlsZUVuYWJsZWQSDi5UdW5HcnBjLkVtcHR5GhIuVHVuR3JwYy5Cb29s",
            "VmFsdWUiABIuCgZFeGl0VUkSDi5UdW5HcnBjLkVtcHR5GhIuVHVuR3JwYy5C",
            "b29sVmFsdWUiABI2Cg9HZXRMYXN0U3luY1RpbWUSDi5UdW5HcnBjLkVtcHR5",
            "GhEuVHVuR3JwYy5EYXRlVGltZSIAEjsKFEdldENvbm5lY3RlZFNpbmNlVXRj",
            "Eg4uVHVuR3JwYy5FbXB0eRoRLlR1bkdycGMuRGF0ZVRpbWUiABJEChBFeHBv",
            "cnRSZWdpc3RyaWVzEhouVHVuR3JwYy5FeHBvcnRQYXRoUmVxdWVzdBoSLlR1",
            "bkdycGMuQm9vbFZhbHVlIgASMgoFWmlwSXQSEy5UdW5HcnBjLlppcFJlcXVl",
            "c3QaEi5UdW5HcnBjLkJvb2xWYWx1ZSIAEkwKGEV4cG9ydE5ldHdvcmtJbmZv",
            "cm1hdGlvbhIaLlR1bkdycGMuRXhwb3J0UGF0aFJlcXVlc3QaEi5UdW5HcnBj",
            "LkJvb2xWYWx1ZSIAEj4KEUdldFJlY2VudEFjdGl2aXR5Eg4uVHVuR3JwYy5F",
            "bXB0eRoXLlR1bkdycGMuUmVjZW50QWN0aXZpdHkiABJAChZHZXRNYW5hZ2Vt",
            "ZW50U2VydmVyVXJsEg4uVHVuR3JwYy5FbXB0eRoULlR1bkdycGMuU3RyaW5n",
            "VmFsdWUiABI7ChFHZXRDb25uZWN0aW9uTmFtZRIOLlR1bkdycGMuRW1wdHka",
            "FC5UdW5HcnBjLlN0cmluZ1ZhbHVlIgASQgoaR2V0RGVza3RvcE5vdGlmaWNh",
            "dGlvbkZsYWcSDi5UdW5HcnBjLkVtcHR5GhIuVHVuR3JwYy5Cb29sVmFsdWUi",
            "AEIvWiBhdy1saW51eC10dW4vc3JjL3BrZy9hcGkvdHVuZ3JwY6oCClR1bm5l",
            "bEdycGNiCGVkaXRpb25zcOgH"));
      // The empty dependency array means the descriptor imports no other descriptors, so every
      // type it references must be defined in these bytes. The seven enum types and the 22 message
      // entries are matched to the descriptor by position, so their order must follow the order of
      // the serialized definitions. Each message entry gives its class, its static Parser and its
      // property names in field order; for example, ZipRequest maps its first field to SourcePath
      // and its second to ExportPath. Empty passes null because it has no fields. The trailing
      // nulls mean no oneofs, nested enums, extensions or nested messages. TunnelGrpc.DateTime is
      // fully qualified so it is never confused with System.DateTime.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::TunnelGrpc.VpnState), typeof(global::TunnelGrpc.VpnDisconnectedReason), typeof(global::TunnelGrpc.LogLevel), typeof(global::TunnelGrpc.TunnelState), typeof(global::TunnelGrpc.KernelTraceState), typeof(global::TunnelGrpc.ProfileConfStatus), typeof(global::TunnelGrpc.TunnelConfigState), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.TrafficRules), global::TunnelGrpc.TrafficRules.Parser, new[]{ "XmlPayload" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.ProfileNames), global::TunnelGrpc.ProfileNames.Parser, new[]{ "Names", "ActiveProfile" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.EnrolledDeviceDetails), global::TunnelGrpc.EnrolledDeviceDetails.Parser, new[]{ "EnrollmentServer", "GroupId", "DeviceSerialNumber", "UserName", "LastUpdateTime" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.EnrollmentSettings), global::TunnelGrpc.EnrollmentSettings.Parser, new[]{ "ServerUrl", "GroupId", "EmailId", "DeviceUdid", "Settings" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.ProcessHmacTokenResponse), global::TunnelGrpc.ProcessHmacTokenResponse.Parser, new[]{ "Success", "StatusMessage" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.ExportPathRequest), global::TunnelGrpc.ExportPathRequest.Parser, new[]{ "ExportPath" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.ZipRequest), global::TunnelGrpc.ZipRequest.Parser, new[]{ "SourcePath", "ExportPath" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.Empty), global::TunnelGrpc.Empty.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.BoolValue), global::TunnelGrpc.BoolValue.Parser, new[]{ "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.StringValue), global::TunnelGrpc.StringValue.Parser, new[]{ "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.IntValue), global::TunnelGrpc.IntValue.Parser, new[]{ "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.DateTime), global::TunnelGrpc.DateTime.Parser, new[]{ "Timestamp" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.RecentActivityItem), global::TunnelGrpc.RecentActivityItem.Parser, new[]{ "Time", "Application", "Tunnel", "Destination" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.RecentActivity), global::TunnelGrpc.RecentActivity.Parser, new[]{ "Items" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.VpnStateResponse), global::TunnelGrpc.VpnStateResponse.Parser, new[]{ "State" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.VpnDisconnectedReasonResponse), global::TunnelGrpc.VpnDisconnectedReasonResponse.Parser, new[]{ "Reason" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.LogLevelResponse), global::TunnelGrpc.LogLevelResponse.Parser, new[]{ "Level" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.LogLevelRequest), global::TunnelGrpc.LogLevelRequest.Parser, new[]{ "Level" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.KernelTraceStateResponse), global::TunnelGrpc.KernelTraceStateResponse.Parser, new[]{ "State" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.TunnelStateResponse), global::TunnelGrpc.TunnelStateResponse.Parser, new[]{ "State" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.ProfileConfStatusResponse), global::TunnelGrpc.ProfileConfStatusResponse.Parser, new[]{ "Status" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::TunnelGrpc.TunnelConfigStateResponse), global::TunnelGrpc.TunnelConfigStateResponse.Parser, new[]{ "State" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
