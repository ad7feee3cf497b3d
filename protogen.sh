#!/bin/bash
# Generates the C# classes of each .proto beside it with protoc and grpc_csharp_plugin of Grpc.Tools
# 2.71.0 (restored by `dotnet restore 011_TunnelGrpc/TunnelGrpc.csproj`). Classes that the parts
# already hold (their *Reflection.cs files, HubAudit, the Apps enums, AccountDetailData) are left
# out of the output, and hubapi.proto's descriptor is written into 008's HubapiReflection.cs.
set -euo pipefail
cd "$(dirname "$0")"
T="${NUGET_PACKAGES:-$HOME/.nuget/packages}/grpc.tools/2.71.0"
case "$(uname -m)" in aarch64|arm64) B="$T/tools/linux_arm64" ;; *) B="$T/tools/linux_x64" ;; esac
OUT="$(mktemp -d)"
trap 'rm -rf "$OUT"' EXIT

# gen <folder> <proto> [type left out ...]
gen() {
  local dir=$1 proto=$2; shift 2
  rm -rf "$OUT"/*
  "$B/protoc" -I"$T/build/native/include" -I"$dir" --csharp_out="$OUT" ${GRPC:+--grpc_out=no_server:"$OUT" --plugin=protoc-gen-grpc="$B/grpc_csharp_plugin"} "$dir/$proto"
  for f in "$OUT"/*.cs; do
    awk -v drop=" $* " '
      skip { if ($0 == "  }") skip = 0; next }
      /^  (\/\/\/|\[)/ { pending = pending $0 "\n"; next }
      /^  public / { n = $0; sub(/ *[:{].*/, "", n); sub(/.* /, "", n)
                     if (index(drop, " " n " ")) { pending = ""; skip = 1; next } }
      { printf "%s", pending; pending = ""; print }' "$f" > "$dir/$(basename "$f")"
  done
}

GRPC=1 gen 011_TunnelGrpc/src api.proto ApiReflection
gen 008_EvviNoHubSdkClientPlatformApi/src hubapi.proto HubapiReflection
awk 'FNR == NR { if (/^            "/) data = data $0 "\n"; next }
     /^            "/ { if (!done) printf "%s", data; done = 1; next } { print }' \
  "$OUT/Hubapi.cs" 008_EvviNoHubSdkClientPlatformApi/src/HubapiReflection.cs > "$OUT/HubapiReflection.cs"
cp "$OUT/HubapiReflection.cs" 008_EvviNoHubSdkClientPlatformApi/src/HubapiReflection.cs
gen 012_EvviNoHubHubApi/src/Apps HubApps.proto HubAppsReflection HubAudit OperationType OperationStateType \
  DeploymentStateType OperationQueuedState FirstDetectionState DependenciesState DownloadState DeploymentExecutionState \
  FinalDetectionState QueryExecDeferralState ExExecutionState ExReasonCode EventSource
gen 012_EvviNoHubHubApi/src/AppCatalog HubAppCatalog.proto HubAppCatalogReflection
gen 012_EvviNoHubHubApi/src/HubToastNotification HubToastMessage.proto HubToastMessageReflection
gen 012_EvviNoHubHubApi/src HubClientApiPayloads.proto AccountDetailData
gen 012_EvviNoHubHubApi/src/Hmac HubHmac.proto
