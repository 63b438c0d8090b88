#!/usr/bin/env bash
# Starts TCloudSync on this machine: builds it, creates the folders that the settings name (TCloud.json,
# or the file given) and the mirror target of their batch job, starts the SMTP server of App.config,
# and runs the program in its own folder under Xvfb, which FreeFileSync needs.
set -e
[ $# -gt 0 ] && set -- "$(realpath "$1")"
cd "$(dirname "$0")"
dotnet build TCloudSync/TCloudSync.csproj
cd TCloudSync/bin/Debug/net48
/usr/bin/python3 - "${1:-TCloud.json}" <<'PY' | xargs -d '\n' mkdir -p
import json, re, sys
d = json.load(open(sys.argv[1], encoding="utf-8-sig"))
print(d["Uri_bkp"], d["Uri_Sync"], d["Uri_LogSync"], *re.findall("<Right>(.*)</Right>", open(d["Uri_BatchRun"]).read()), sep="\n")
PY
/usr/bin/python3 -u -m aiosmtpd -n -l localhost:2525 > smtp.log 2>&1 &
trap 'kill $!' EXIT
MONO_IOMAP=all xvfb-run -a mono TCloudSync.exe "$@"
echo "Mail received by the SMTP server: $PWD/smtp.log"
