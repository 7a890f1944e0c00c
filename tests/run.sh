#!/usr/bin/env bash
# The test command: starts Dovecot (tests/dovecot.conf) when it is not running, then runs the
# tests under Mono and Xvfb. Run from the project's root: bash tests/run.sh
set -e
cd "$(dirname "$0")/.."
if ! (exec 3<>/dev/tcp/127.0.0.1/10143) 2>/dev/null; then
  mkdir -p /tmp/amb-dovecot/mail /tmp/amb-dovecot/state
  cp tests/dovecot.passwd /tmp/amb-dovecot/passwd
  chown -R dovecot:dovecot /tmp/amb-dovecot/mail
  dovecot -c "$PWD/tests/dovecot.conf" </dev/null >/dev/null 2>&1
  sleep 1
fi
MONO_IOMAP=all xvfb-run -a dotnet test tests/All_Mail_Backup_V2.Tests.csproj "$@"
