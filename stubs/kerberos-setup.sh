#!/usr/bin/env bash
# Stand-in for Windows sign-in, not a real domain: a local MIT Kerberos realm whose KDC listens on
# 127.0.0.1, with the principals that integrated security asks for (this user and MSSQLSvc for
# localhost and this host's name), and a ticket for this user from kinit. Run as root; it can be
# run again.
set -euo pipefail
REALM=BACKEND.LOCAL
PASSWORD=stand-in
if ! command -v krb5kdc >/dev/null || ! command -v kadmin.local >/dev/null || ! command -v kinit >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y krb5-kdc krb5-admin-server krb5-user
fi
if ! grep -q "$REALM" /etc/krb5.conf 2>/dev/null; then
  cat > /etc/krb5.conf <<CONF
[libdefaults]
    default_realm = $REALM
    dns_lookup_kdc = false
    rdns = false
[realms]
    $REALM = {
        kdc = 127.0.0.1
    }
[domain_realm]
    localhost = $REALM
    $(hostname) = $REALM
CONF
fi
mkdir -p /etc/krb5kdc /var/lib/krb5kdc
if [ ! -f /var/lib/krb5kdc/principal ]; then
  printf '[kdcdefaults]\n    kdc_listen = 127.0.0.1:88\n    kdc_tcp_listen = 127.0.0.1:88\n' > /etc/krb5kdc/kdc.conf
  kdb5_util create -s -r "$REALM" -P "$PASSWORD" >/dev/null
fi
for principal in "$(id -un)" MSSQLSvc/localhost MSSQLSvc/localhost:sqlexpress "MSSQLSvc/$(hostname)" "MSSQLSvc/$(hostname):sqlexpress"; do
  kadmin.local -q "getprinc $principal" 2>/dev/null | grep -q "^Principal:" || kadmin.local -q "addprinc -pw $PASSWORD $principal" >/dev/null 2>&1
done
pgrep -x krb5kdc >/dev/null || krb5kdc
echo "$PASSWORD" | kinit "$(id -un)@$REALM" >/dev/null
klist | head -3
