#!/usr/bin/env bash
# Stand-in directory: starts OpenLDAP's slapd on ldap://127.0.0.1:3389 with fresh seed data (ldap.sh start),
# or stops it by its pid (ldap.sh stop). Needs Debian's slapd and ldap-utils.
set -e
here=$(cd "$(dirname "$0")" && pwd)
run=${LDAP_RUN_DIR:-${TMPDIR:-/tmp}/belteren-ldap}
url=ldap://127.0.0.1:3389

stop() {
    if [ -f "$run/slapd.pid" ]; then
        pid=$(cat "$run/slapd.pid")
        kill "$pid" 2>/dev/null || true
        while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
    fi
    rm -rf "$run"
}

stop
[ "${1:-start}" = stop ] && exit 0

mkdir -p "$run/data"
sed -e "s|@HERE@|$here|g" -e "s|@RUN@|$run|g" "$here/slapd.conf" > "$run/slapd.conf"
/usr/sbin/slapd -h "$url/" -f "$run/slapd.conf"
for _ in $(seq 50); do ldapsearch -x -H "$url" -s base -b "" >/dev/null 2>&1 && break; sleep 0.1; done
ldapadd -x -H "$url" -D "cn=admin,dc=belteren,dc=test" -w secret -f "$here/seed.ldif" >/dev/null
echo "slapd running on $url (pid $(cat "$run/slapd.pid"))"
