#!/bin/bash
# Generates the C# classes of one .proto with protoc and grpc_csharp_plugin of Grpc.Tools 2.71.0, for the
# build (protogen.targets): protogen.sh <Grpc.Tools folder> <output folder> <proto> [type left out ...];
# a non-empty GRPC generates the gRPC client too. Classes that the parts already hold (their *Reflection.cs
# files, HubAudit, the Apps enums, AccountDetailData) are left out of the output.
set -euo pipefail
T=$1 DEST=$2 PROTO=$3; shift 3
case "$(uname -m)" in aarch64|arm64) B="$T/tools/linux_arm64" ;; *) B="$T/tools/linux_x64" ;; esac
OUT="$(mktemp -d)"
trap 'rm -rf "$OUT"' EXIT
"$B/protoc" -I"$T/build/native/include" -I"$(dirname "$PROTO")" --csharp_out="$OUT" ${GRPC:+--grpc_out=no_server:"$OUT" --plugin=protoc-gen-grpc="$B/grpc_csharp_plugin"} "$PROTO"
mkdir -p "$DEST"
for f in "$OUT"/*.cs; do
  awk -v drop=" $* " '
    skip { if ($0 == "  }") skip = 0; next }
    /^  (\/\/\/|\[)/ { pending = pending $0 "\n"; next }
    /^  public / { n = $0; sub(/ *[:{].*/, "", n); sub(/.* /, "", n)
                   if (index(drop, " " n " ")) { pending = ""; skip = 1; next } }
    { printf "%s", pending; pending = ""; print }' "$f" > "$DEST/$(basename "$f")"
done
