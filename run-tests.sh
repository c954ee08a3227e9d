#!/usr/bin/env bash
# Installs what is missing (as root), builds everything and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"

# The net48 tests run under Mono.
if ! dpkg -s mono-complete ca-certificates-mono >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete ca-certificates-mono
fi

dotnet build Outlook2CRM.slnx
dotnet test Outlook2CRM.slnx --no-build
