#!/usr/bin/env bash
# Builds every project of VSR.sln (the ISE add-on included) and runs the tests. What the tests need is installed when
# missing: Debian's dovecot-imapd, dovecot-lmtpd, dovecot-submissiond and opensmtpd (the e-mail tests start them on
# loopback) and PowerShell 7.6.10 as a dotnet tool (the module's tests). Run as root: the module's cmdlets need an
# administrator, and apt-get installs the mail servers.
set -euo pipefail
cd "$(dirname "$0")"

command -v dotnet >/dev/null || { echo "dotnet SDK missing"; exit 1; }
[ "$(id -u)" = 0 ] || { echo "run as root: the PowerShell module's tests need an administrator, apt-get installs the mail servers"; exit 1; }

if ! command -v dovecot >/dev/null || ! command -v smtpd >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends dovecot-imapd dovecot-lmtpd dovecot-submissiond opensmtpd >/dev/null
fi
[ -x "$HOME/.dotnet/tools/pwsh" ] || command -v pwsh >/dev/null || dotnet tool install --global PowerShell --version 7.6.10

dotnet build VSR.sln
dotnet test VSR.sln --no-build
