#!/usr/bin/env bash
# Builds everything and runs every test under Mono inside Xvfb, with a PostgreSQL server and an
# sshd started on this machine for the tests (both on loopback, in a temporary folder).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

work=$(mktemp -d)
chmod 755 "$work"
cleanup() {
  [ -f "$work/ssh/sshd.pid" ] && kill "$(cat "$work/ssh/sshd.pid")" 2>/dev/null || true
  [ -d "$work/pg/data" ] && su postgres -c "$pgbin/pg_ctl -D $work/pg/data -m immediate stop" >/dev/null 2>&1 || true
  rm -rf "$work"
}
trap cleanup EXIT

free_port() { # first port from $1 up that nothing listens on
  local p=$1
  while (echo >"/dev/tcp/127.0.0.1/$p") 2>/dev/null; do p=$((p + 1)); done
  echo "$p"
}

# PostgreSQL: a cluster of its own, a role and a database for the tests
pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
pgport=$(free_port 55432)
mkdir -p "$work/pg" && chown postgres "$work/pg"
su postgres -c "$pgbin/initdb -D $work/pg/data -A trust -U postgres" >/dev/null
su postgres -c "$pgbin/pg_ctl -D $work/pg/data -l $work/pg/log -w -o '-p $pgport -k $work/pg -c listen_addresses=localhost' start" >/dev/null
psql -q -h "$work/pg" -p "$pgport" -U postgres -c "CREATE ROLE telvivia LOGIN PASSWORD 'telvivia'" -c "CREATE DATABASE telvivia_test OWNER telvivia"
export TELVIVIA_TEST_PG="Host=localhost;Port=$pgport;Database=telvivia_test;Username=telvivia;Password=telvivia"

# sshd: host key, a client key and a passphrase-protected one, the current user as the login,
# SFTP sessions starting in a folder of their own
mkdir -p "$work/ssh" "$work/sftp" /run/sshd
ssh-keygen -q -t ed25519 -N '' -f "$work/ssh/host_key"
ssh-keygen -q -t ed25519 -N '' -f "$work/ssh/client_key"
ssh-keygen -q -t ed25519 -N 'telvivia-pass' -f "$work/ssh/client_key_pp"
cat "$work/ssh/client_key.pub" "$work/ssh/client_key_pp.pub" >"$work/ssh/authorized_keys"
chmod 600 "$work/ssh/authorized_keys"
sshport=$(free_port 52222)
cat >"$work/ssh/sshd_config" <<CONF
Port $sshport
ListenAddress 127.0.0.1
HostKey $work/ssh/host_key
PidFile $work/ssh/sshd.pid
AuthorizedKeysFile $work/ssh/authorized_keys
PasswordAuthentication no
KbdInteractiveAuthentication no
PubkeyAuthentication yes
PermitRootLogin prohibit-password
StrictModes no
UsePAM no
Subsystem sftp internal-sftp -d $work/sftp
CONF
/usr/sbin/sshd -f "$work/ssh/sshd_config" -E "$work/ssh/sshd.log"
export TELVIVIA_TEST_SFTP_HOST=localhost TELVIVIA_TEST_SFTP_PORT=$sshport TELVIVIA_TEST_SFTP_USER=$(id -un)
export TELVIVIA_TEST_SFTP_KEY=$work/ssh/client_key TELVIVIA_TEST_SFTP_KEY_PP=$work/ssh/client_key_pp
export TELVIVIA_TEST_SFTP_PASSPHRASE=telvivia-pass TELVIVIA_TEST_SFTP_HOME=$work/sftp
export TELVIVIA_TEST_SFTP_HOSTKEY=$(ssh-keygen -lf "$work/ssh/host_key.pub" | awk '{print $2}')

dotnet build app/Sample/TelviVia.SampleApp.csproj
# -ac: the screens connect even when the cookie no longer matches (the host's name changed after
# xvfb-run wrote it); Xvfb's own errors are shown when the tests fail
xvfb-run -a -e "$work/xvfb.log" -s "-ac -screen 0 1280x1024x24" dotnet test tests/TelviVia.Tests/TelviVia.Tests.csproj "$@" ||
  { status=$?; cat "$work/xvfb.log" >&2; exit $status; }
