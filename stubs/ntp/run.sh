#!/usr/bin/env bash
# Stand-in for the NTP pool: runs the given command against a real chronyd (Debian's chrony) on
# 127.0.0.1 port 123, its clock 5 s ahead, with pool.ntp.org pointed at 127.0.0.1 by a private
# hosts file in a mount namespace of its own. The machine's hosts file stays as it is.
set -u
if ! command -v chronyd >/dev/null || ! command -v faketime >/dev/null; then
    (apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends chrony faketime) >/dev/null || exit 1
fi
dir=$(mktemp -d)
printf 'local stratum 8\nallow 127.0.0.1\nbindaddress 127.0.0.1\ncmdport 0\npidfile %s/chronyd.pid\n' "$dir" > "$dir/chrony.conf"
printf '127.0.0.1 localhost pool.ntp.org\n' > "$dir/hosts"
faketime -f +5s chronyd -x -f "$dir/chrony.conf"
# The tests stop and continue the server by this pid, and point pool.ntp.org elsewhere in this file.
export NTP_SERVER_PID=$(cat "$dir/chronyd.pid") NTP_HOSTS="$dir/hosts"
unshare -m sh -c 'mount --bind "$0" /etc/hosts && exec "$@"' "$dir/hosts" "$@"
code=$?
kill "$NTP_SERVER_PID"
rm -rf "$dir"
exit $code
