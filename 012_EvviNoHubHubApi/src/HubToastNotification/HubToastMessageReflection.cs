/*
 * Builds the protobuf file descriptor for the hub toast message set once and exposes it through
 * Descriptor. The static constructor decodes a base64 text into serialized descriptor bytes. It
 * hands them to FromGeneratedCode together with a table that ties each entry in the descriptor to
 * its C# type: one top-level enum, ActivationType, and the message classes with their parsers,
 * property names, oneof names, nested enums and nested map-entry slots. Any message class added to
 * or renamed in this namespace has to appear consistently both in the bytes and in that table.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace EvviNo.Hub.HubApi.HubToastNotification {

  /// <summary>Holder for reflection information generated from Protos/HubToastMessage.proto</summary>
  public static class HubToastMessageReflection {

    /// <summary>File descriptor for Protos/HubToastMessage.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this getter triggers the static constructor on first use. The runtime runs that
      // constructor once and makes other threads wait until it finishes, so every caller sees the
      // same fully built descriptor.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only by the static constructor below and never replaced afterwards.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs before the first access to Descriptor. If decoding or building fails, the runtime wraps
    /// the error in TypeInitializationException, and every later access to this class throws the
    /// same way for the rest of the process.
    /// </summary>
    static HubToastMessageReflection() {
      // The string pieces are joined and decoded from base64 into serialized FileDescriptorProto
      // bytes; how the text is split has no effect on the bytes. Changing any character changes or
      // corrupts the descriptor, and the result must stay consistent with the type table passed
      // below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Chxwcm90b3MvSHViVG9hc3RNZXNzYWdlLnByb3RvIuQBCgtBZGRIdWJUb2Fz",
            "dBIQCghncm91cF9pZBgBIAEoCRIOCgZ0YWdfaWQYAiABKAkSFwoPZXhwaXJh",
            "dGlvbl90aW1lGAMgASgJEhYKDnN1cHByZXNzX3BvcHVwGAQgASgIEhkKEWV4",
            "cGlyZXNfb25fcmVib290GAUgASgIEiEKB2NvbnRlbnQYBiABKAsyEC5IdWJU",
            "b2FzdENvbnRlbnQSIwobY2xlYXJfcHJldmlvdXNfbm90aWZpY2F0aW9uGAcg",
            "ASgIEh8KF2lzX3BlcnNpc3RlbmNlX3JlcXVpcmVkGAggASgIItwBCg9IdWJU",
            "b2FzdENvbnRlbnQSIwoNdmlzdWFsX2ZpZWxkcxgBIAMoCzIMLlZpc3VhbEZp",
            "ZWxkEiEKDGlucHV0X2ZpZWxkcxgCIAMoCzILLklucHV0RmllbGQSGAoHYnV0",
            "dG9ucxgDIAMoCzIHLkJ1dHRvbhIiCgxjb250ZXh0X21lbnUYBCABKAsyDC5D",
            "b250ZXh0TWVudRIZChFvbl9jbGlja19hcmd1bWVudBgFIAEoCRIYChBzdGF5",
            "X2FmdGVyX2NsaWNrGAYgASgIEg4KBmhlYWRlchgHIAEoCSJ8CgtWaXN1YWxG",
            "aWVsZBIgCgp0ZXh0X2Jsb2NrGAEgASgLMgouVGV4dEJsb2NrSAASJAoMcHJv",
            "Z3Jlc3NfYmFyGAIgASgLMgwuUHJvZ3Jlc3NCYXJIABIXCgVpbWFnZRgDIAEo",
            "CzIGLkltYWdlSABCDAoKZmllbGRfdHlwZSKtAwoJVGV4dEJsb2NrEgoKAmlk",
            "GAEgASgJEgwKBHRleHQYAiABKAkSEAoIbGFuZ3VhZ2UYAyABKAkSEQoJd3Jh",
            "cF90ZXh0GAQgASgIEhEKCW1pbl9saW5lcxgFIAEoBRIRCgltYXhfbGluZXMY",
            "BiABKAUSKAoKdGV4dF9zdHlsZRgHIAEoDjIULlRleHRCbG9jay5UZXh0U3R5",
            "bGUSMAoOdGV4dF9hbGlnbm1lbnQYCCABKA4yGC5UZXh0QmxvY2suVGV4dEFs",
            "aWdubWVudCJnCglUZXh0U3R5bGUSEwoPVEVYVF9TVFlMRV9CT0RZEAASGAoU",
            "VEVYVF9TVFlMRV9TVUJfVElUTEUQARIUChBURVhUX1NUWUxFX1RJVExFEAIS",
            "FQoRVEVYVF9TVFlMRV9IRUFERVIQAyJ2Cg1UZXh0QWxpZ25tZW50EhcKE1RF",
            "WFRfQUxJR05NRU5UX0FVVE8QABIXChNURVhUX0FMSUdOTUVOVF9MRUZUEAES",
            "GQoVVEVYVF9BTElHTk1FTlRfQ0VOVEVSEAISGAoUVEVYVF9BTElHTk1FTlRf",
            "UklHSFQQAyJdCgtQcm9ncmVzc0JhchIKCgJpZBgBIAEoCRINCgV0aXRsZRgC",
            "IAEoCRINCgV2YWx1ZRgDIAEoBRIUCgx2YWx1ZV9zdHJpbmcYBCABKAkSDgoG",
            "c3RhdHVzGAUgASgJIskCCgVJbWFnZRIKCgJpZBgBIAEoCRIOCgZzb3VyY2UY",
            "AiABKAkSFgoOYWx0ZXJuYXRlX3RleHQYAyABKAkSFQoNcmVtb3ZlX21hcmdp",
            "bhgEIAEoCBIkCgppbWFnZV9jcm9wGAUgASgOMhAuSW1hZ2UuSW1hZ2VDcm9w",
            "EioKD2ltYWdlX2FsaWdubWVudBgGIAEoDjIRLkltYWdlLkltYWdlQWxpZ24i",
            "NwoJSW1hZ2VDcm9wEhMKD0lNQUdFX0NST1BfTk9ORRAAEhUKEUlNQUdFX0NS",
            "T1BfQ0lSQ0xFEAEiagoKSW1hZ2VBbGlnbhIWChJJTUFHRV9BTElHTl9DRU5U",
            "RVIQABIXChNJTUFHRV9BTElHTl9TVFJFVENIEAESFAoQSU1BR0VfQUxJR05f",
            "TEVGVBACEhUKEUlNQUdFX0FMSUdOX1JJR0hUEAMigwEKCklucHV0RmllbGQS",
            "IQoIdGV4dF9ib3gYASABKAsyDS5JbnB1dFRleHRCb3hIABIrCg1zZWxlY3Rp",
            "b25fYm94GAIgASgLMhIuSW5wdXRTZWxlY3Rpb25Cb3hIABIXCgZidXR0b24Y",
            "AyABKAsyBy5CdXR0b25CDAoKaW5wdXRfdHlwZSJYCgxJbnB1dFRleHRCb3gS",
            "CgoCaWQYASABKAkSDQoFdGl0bGUYAiABKAkSHAoUcGxhY2VfaG9sZGVyX2Nv",
            "bnRlbnQYAyABKAkSDwoHY29udGVudBgEIAEoCSJVChFJbnB1dFNlbGVjdGlv",
            "bkJveBIKCgJpZBgBIAEoCRINCgV0aXRsZRgCIAEoCRIWCg5zZWxlY3RlZF9p",
            "bmRleBgDIAEoBRINCgVpdGVtcxgEIAMoCSKIAQoGQnV0dG9uEh4KBmJ1dHRv",
            "bhgBIAEoCzIMLkJhc2ljQnV0dG9uSAASJwoNZGltaXNzX2J1dHRvbhgCIAEo",
            "CzIOLkRpc21pc3NCdXR0b25IABImCg1zbm9vemVfYnV0dG9uGAMgASgLMg0u",
            "U25vb3plQnV0dG9uSABCDQoLYnV0dG9uX3R5cGUiXgoLQmFzaWNCdXR0b24S",
            "DwoHY29udGVudBgBIAEoCRIRCglhcmd1bWVudHMYAiABKAkSEQoJaW1hZ2Vf",
            "dXJpGAMgASgJEhgKEHN0YXlfYWZ0ZXJfY2xpY2sYBCABKAgiOQoLQ29udGV4",
            "dE1lbnUSKgoUY29udGV4dF9tZW51X2J1dHRvbnMYASADKAsyDC5CYXNpY0J1",
            "dHRvbiJdCgxTbm9vemVCdXR0b24SDwoHY29udGVudBgBIAEoCRIRCglpbWFn",
            "ZV91cmkYAiABKAkSKQoNc2VsZWN0aW9uX2JveBgDIAEoCzISLklucHV0U2Vs",
            "ZWN0aW9uQm94IjMKDURpc21pc3NCdXR0b24SDwoHY29udGVudBgBIAEoCRIR",
            "CglpbWFnZV91cmkYAiABKAkirgEKEUh1YlRvYXN0QWN0aXZhdGVkEigKD2Fj",
            "dGl2YXRpb25fdHlwZRgBIAEoDjIPLkFjdGl2YXRpb25UeXBlEhAKCGFyZ3Vt",
            "ZW50GAIgASgJEi4KBnZhbHVlcxgDIAMoCzIeLkh1YlRvYXN0QWN0aXZhdGVk",
            "LlZhbHVlc0VudHJ5Gi0KC1ZhbHVlc0VudHJ5EgsKA2tleRgBIAEoCRINCgV2",
            "YWx1ZRgCIAEoCToCOAEiMQoNUXVlcnlIdWJUb2FzdBIQCghncm91cF9pZBgB",
            "IAEoCRIOCgZ0YWdfaWQYAiABKAki4AEKFFF1ZXJ5SHViVG9hc3RSZXBvbnNl",
            "EhAKCGdyb3VwX2lkGAEgASgJEg4KBnRhZ19pZBgCIAEoCRIPCgdjb250ZW50",
            "GAMgASgJEjEKBnZhbHVlcxgEIAMoCzIhLlF1ZXJ5SHViVG9hc3RSZXBvbnNl",
            "LlZhbHVlc0VudHJ5EhoKEmlzX3BvcHVwX3N1cHJlc3NlZBgFIAEoCBIXCg9l",
            "eHBpcmF0aW9uX3RpbWUYBiABKAkaLQoLVmFsdWVzRW50cnkSCwoDa2V5GAEg",
            "ASgJEg0KBXZhbHVlGAIgASgJOgI4ASIyCg5SZW1vdmVIdWJUb2FzdBIQCghn",
            "cm91cF9pZBgBIAEoCRIOCgZ0YWdfaWQYAiABKAkiRwoUVG9hc3RNZXNzYWdl",
            "UmVzcG9uc2USHwoXaXNfb3BlcmF0aW9uX3N1Y2Nlc3NmdWwYASABKAgSDgoG",
            "ZXJyb3JzGAIgAygJIqcBCg5VcGRhdGVIdWJUb2FzdBIQCghncm91cF9pZBgB",
            "IAEoCRIOCgZ0YWdfaWQYAiABKAkSFwoPc2VxdWVuY2VfbnVtYmVyGAMgASgF",
            "EisKBnZhbHVlcxgEIAMoCzIbLlVwZGF0ZUh1YlRvYXN0LlZhbHVlc0VudHJ5",
            "Gi0KC1ZhbHVlc0VudHJ5EgsKA2tleRgBIAEoCRINCgV2YWx1ZRgCIAEoCToC",
            "OAEixQEKEEh1YlRvYXN0RGlzbXNzZWQSMQoGcmVhc29uGAEgASgOMiEuSHVi",
            "VG9hc3REaXNtc3NlZC5EaXNtaXNzYWxSZWFzb24ifgoPRGlzbWlzc2FsUmVh",
            "c29uEiIKHkRJU01JU1NBTF9SRUFTT05fVVNFUl9DQU5DRUxFRBAAEicKI0RJ",
            "U01JU1NBTF9SRUFTT05fQVBQTElDQVRJT05fSElEREVOEAESHgoaRElTTUlT",
            "U0FMX1JFQVNPTl9USU1FRF9PVVQQAiIkCg5IdWJUb2FzdEZhaWxlZBISCgpl",
            "cnJvcl9jb2RlGAEgASgJKkcKDkFjdGl2YXRpb25UeXBlEhkKFUFDVElWQVRJ",
            "T05fVFlQRV9UT0FTVBAAEhoKFkFDVElWQVRJT05fVFlQRV9CVVRUT04QAUIv",
            "qgIsV29ya3NwYWNlT25lLkh1Yi5IdWJBcGkuSHViVG9hc3ROb3RpZmljYXRp",
            "b25iBnByb3RvMw=="));
      // FromGeneratedCode builds the descriptor from those bytes, and the empty array means this
      // file imports no other proto files. The table lists ActivationType as the only top-level
      // enum and no extensions, then one entry per message in the order of the descriptor. Each
      // entry holds the CLR type, its parser, property names in field order, oneof names
      // (FieldType, InputType, ButtonType), nested enum types, and a single null nested slot for
      // each Values map. Button_ carries its suffix because a C# member cannot share its enclosing
      // type's name.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::EvviNo.Hub.HubApi.HubToastNotification.ActivationType), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.AddHubToast), global::EvviNo.Hub.HubApi.HubToastNotification.AddHubToast.Parser, new[]{ "GroupId", "TagId", "ExpirationTime", "SuppressPopup", "ExpiresOnReboot", "Content", "ClearPreviousNotification", "IsPersistenceRequired" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.HubToastContent), global::EvviNo.Hub.HubApi.HubToastNotification.HubToastContent.Parser, new[]{ "VisualFields", "InputFields", "Buttons", "ContextMenu", "OnClickArgument", "StayAfterClick", "Header" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.VisualField), global::EvviNo.Hub.HubApi.HubToastNotification.VisualField.Parser, new[]{ "TextBlock", "ProgressBar", "Image" }, new[]{ "FieldType" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.TextBlock), global::EvviNo.Hub.HubApi.HubToastNotification.TextBlock.Parser, new[]{ "Id", "Text", "Language", "WrapText", "MinLines", "MaxLines", "TextStyle", "TextAlignment" }, null, new[]{ typeof(global::EvviNo.Hub.HubApi.HubToastNotification.TextBlock.Types.TextStyle), typeof(global::EvviNo.Hub.HubApi.HubToastNotification.TextBlock.Types.TextAlignment) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.ProgressBar), global::EvviNo.Hub.HubApi.HubToastNotification.ProgressBar.Parser, new[]{ "Id", "Title", "Value", "ValueString", "Status" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.Image), global::EvviNo.Hub.HubApi.HubToastNotification.Image.Parser, new[]{ "Id", "Source", "AlternateText", "RemoveMargin", "ImageCrop", "ImageAlignment" }, null, new[]{ typeof(global::EvviNo.Hub.HubApi.HubToastNotification.Image.Types.ImageCrop), typeof(global::EvviNo.Hub.HubApi.HubToastNotification.Image.Types.ImageAlign) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.InputField), global::EvviNo.Hub.HubApi.HubToastNotification.InputField.Parser, new[]{ "TextBox", "SelectionBox", "Button" }, new[]{ "InputType" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.InputTextBox), global::EvviNo.Hub.HubApi.HubToastNotification.InputTextBox.Parser, new[]{ "Id", "Title", "PlaceHolderContent", "Content" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.InputSelectionBox), global::EvviNo.Hub.HubApi.HubToastNotification.InputSelectionBox.Parser, new[]{ "Id", "Title", "SelectedIndex", "Items" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.Button), global::EvviNo.Hub.HubApi.HubToastNotification.Button.Parser, new[]{ "Button_", "DimissButton", "SnoozeButton" }, new[]{ "ButtonType" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.BasicButton), global::EvviNo.Hub.HubApi.HubToastNotification.BasicButton.Parser, new[]{ "Content", "Arguments", "ImageUri", "StayAfterClick" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.ContextMenu), global::EvviNo.Hub.HubApi.HubToastNotification.ContextMenu.Parser, new[]{ "ContextMenuButtons" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.SnoozeButton), global::EvviNo.Hub.HubApi.HubToastNotification.SnoozeButton.Parser, new[]{ "Content", "ImageUri", "SelectionBox" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.DismissButton), global::EvviNo.Hub.HubApi.HubToastNotification.DismissButton.Parser, new[]{ "Content", "ImageUri" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.HubToastActivated), global::EvviNo.Hub.HubApi.HubToastNotification.HubToastActivated.Parser, new[]{ "ActivationType", "Argument", "Values" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.QueryHubToast), global::EvviNo.Hub.HubApi.HubToastNotification.QueryHubToast.Parser, new[]{ "GroupId", "TagId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.QueryHubToastReponse), global::EvviNo.Hub.HubApi.HubToastNotification.QueryHubToastReponse.Parser, new[]{ "GroupId", "TagId", "Content", "Values", "IsPopupSupressed", "ExpirationTime" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.RemoveHubToast), global::EvviNo.Hub.HubApi.HubToastNotification.RemoveHubToast.Parser, new[]{ "GroupId", "TagId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.ToastMessageResponse), global::EvviNo.Hub.HubApi.HubToastNotification.ToastMessageResponse.Parser, new[]{ "IsOperationSuccessful", "Errors" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.UpdateHubToast), global::EvviNo.Hub.HubApi.HubToastNotification.UpdateHubToast.Parser, new[]{ "GroupId", "TagId", "SequenceNumber", "Values" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.HubToastDismssed), global::EvviNo.Hub.HubApi.HubToastNotification.HubToastDismssed.Parser, new[]{ "Reason" }, null, new[]{ typeof(global::EvviNo.Hub.HubApi.HubToastNotification.HubToastDismssed.Types.DismissalReason) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::EvviNo.Hub.HubApi.HubToastNotification.HubToastFailed), global::EvviNo.Hub.HubApi.HubToastNotification.HubToastFailed.Parser, new[]{ "ErrorCode" }, null, null, null, null)
          }));
    }
  }
}

#endregion Designer generated code
