/*
 * Builds, once per process, the protobuf file descriptor for the app catalog's Application and
 * Applications message types, and exposes it through Descriptor. The static constructor decodes a
 * Base64 serialized descriptor. It then binds each described message to its CLR class, parser and
 * property names, so that reflection-based features such as JSON formatting can find them.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
namespace EvviNo.Hub.HubApi.AppCatalog {

  /// <summary>Holder for reflection information generated from protos/HubAppCatalog.proto</summary>
  public static class HubAppCatalogReflection {

    #region Descriptor
    /// <summary>File descriptor for protos/HubAppCatalog.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only in the static constructor, which runs before any static member is first
    /// accessed, so the getter never sees null.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    static HubAppCatalogReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Chpwcm90b3MvSHViQXBwQ2F0YWxvZy5wcm90byJECgtBcHBsaWNhdGlvbhIU",
            "Cgxwcm9kdWN0X2NvZGUYASABKAkSDAoEbmFtZRgCIAEoCRIRCglwdXNoX21v",
            "ZGUYAyABKAkiMgoMQXBwbGljYXRpb25zEiIKDGFwcGxpY2F0aW9ucxgBIAMo",
            "CzIMLkFwcGxpY2F0aW9uQiWqAiJXb3Jrc3BhY2VPbmUuSHViLkh1YkFwaS5B",
            "cHBDYXRhbG9nYgZwcm90bzM="));
      // The empty array means no other descriptors are imported. The property-name arrays map
      // fields to CLR properties by position, so their order must match the field order inside the
      // serialized descriptor.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.AppCatalog.Application), global::EvviNo.Hub.HubApi.AppCatalog.Application.Parser, new[]{ "ProductCode", "Name", "PushMode" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.AppCatalog.Applications), global::EvviNo.Hub.HubApi.AppCatalog.Applications.Parser, new[]{ "Applications_" }, null, null, null, null)
          }));
    }
    #endregion

  }
}
#endregion Designer generated code
