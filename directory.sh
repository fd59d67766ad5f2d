#!/bin/sh
# The directory that stands in for Active Directory: Debian's slapd (slapd and ldap-utils, installed
# when missing) with a small directory of its own in $OBNOLIX_RUN/ldap (default .run/ldap), on
# 127.0.0.1:$OBNOLIX_LDAP_PORT (default 8389) only, readable without signing in. Made on first
# start: the AD attributes and classes the user synchronization reads (ad.schema) and the group
# ObnoLixUsers (ADGroup in Configuration.xml) with two users, alice (active, password alice) and bob
# (disabled).
# Used by start.sh and stop.sh:
#   ./directory.sh start | stop
set -e
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN="${OBNOLIX_RUN:-$ROOT/.run}"
PORT="${OBNOLIX_LDAP_PORT:-8389}"
DIR="$RUN/ldap"

alive() {
    [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null
}

if [ "$1" = "stop" ]; then
    if alive "$DIR/slapd.pid"; then
        pid=$(cat "$DIR/slapd.pid")
        kill "$pid"
        i=0
        while kill -0 "$pid" 2>/dev/null && [ $i -lt 100 ]; do
            sleep 0.1
            i=$((i + 1))
        done
    fi
    exit 0
fi

if [ ! -x /usr/sbin/slapd ] || ! command -v ldapsearch > /dev/null 2>&1; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get install -y slapd ldap-utils || { apt-get update && apt-get install -y slapd ldap-utils; }
fi

if [ ! -f "$DIR/db/data.mdb" ]; then
    mkdir -p "$DIR/db"
    # Active Directory's names for the login, the account flags (bit 2: disabled) and the classes;
    # every object also has its name (the RDN value), as in Active Directory.
    cat > "$DIR/ad.schema" <<'SCHEMA'
attributetype ( 1.2.840.113556.1.4.221 NAME 'sAMAccountName'
    EQUALITY caseIgnoreMatch SUBSTR caseIgnoreSubstringsMatch
    SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 SINGLE-VALUE )
attributetype ( 1.2.840.113556.1.4.8 NAME 'userAccountControl'
    EQUALITY integerMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.27 SINGLE-VALUE )
objectclass ( 1.2.840.113556.1.5.9 NAME 'user' SUP inetOrgPerson STRUCTURAL
    MUST sAMAccountName MAY ( userAccountControl $ name ) )
objectclass ( 1.2.840.113556.1.5.8 NAME 'group' SUP groupOfNames STRUCTURAL MAY name )
SCHEMA
    # The database holds the empty suffix, so that a search from the server's root
    # (LDAP://host:port, as the synchronization binds) finds the group and its members.
    cat > "$DIR/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
include $DIR/ad.schema
pidfile $DIR/slapd.pid
modulepath /usr/lib/ldap
moduleload back_mdb
database mdb
suffix ""
rootdn "cn=admin,dc=obnolix,dc=local"
directory $DIR/db
access to * by * read
CONF
    cat > "$DIR/directory.ldif" <<'LDIF'
dn: dc=local
objectClass: domain
dc: local

dn: dc=obnolix,dc=local
objectClass: domain
dc: obnolix

dn: ou=Users,dc=obnolix,dc=local
objectClass: organizationalUnit
ou: Users

dn: cn=Alice Smith,ou=Users,dc=obnolix,dc=local
objectClass: user
cn: Alice Smith
name: Alice Smith
sn: Smith
givenName: Alice
sAMAccountName: alice
userAccountControl: 512
userPassword: alice
mail: alice@obnolix.local
telephoneNumber: +1 555 0101

dn: cn=Bob Jones,ou=Users,dc=obnolix,dc=local
objectClass: user
cn: Bob Jones
name: Bob Jones
sn: Jones
givenName: Bob
sAMAccountName: bob
userAccountControl: 514
mail: bob@obnolix.local

dn: cn=ObnoLixUsers,ou=Users,dc=obnolix,dc=local
objectClass: group
cn: ObnoLixUsers
name: ObnoLixUsers
member: cn=Alice Smith,ou=Users,dc=obnolix,dc=local
member: cn=Bob Jones,ou=Users,dc=obnolix,dc=local
LDIF
    /usr/sbin/slapadd -f "$DIR/slapd.conf" -l "$DIR/directory.ldif" > "$DIR/slapadd.log" 2>&1
fi
if ! alive "$DIR/slapd.pid"; then
    /usr/sbin/slapd -f "$DIR/slapd.conf" -h "ldap://127.0.0.1:$PORT/"
    i=0
    until ldapsearch -x -H "ldap://127.0.0.1:$PORT" -b "" -s base > /dev/null 2>&1; do
        i=$((i + 1))
        if [ $i -gt 50 ]; then
            echo "slapd did not start on 127.0.0.1:$PORT" >&2
            exit 1
        fi
        sleep 0.1
    done
fi
