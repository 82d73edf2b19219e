#!/bin/bash
# Local mail servers for the help desk, on 127.0.0.1: exim4 (SMTP, port 25) delivers mail for the domain
# helpdesk.test into the Maildirs of the local users support, customer and admin (password = user name);
# dovecot (POP3, port 110) serves those Maildirs; exim also takes AUTH PLAIN and LOGIN (no TLS) with the
# same users and passwords, and mail without a login as before. The tests use their own mailboxes, testsupport and
# testcustomer, so that the running app's mail checker (which empties its department's mailbox) and
# the tests do not take each other's mail. Mail for any other domain or an unknown user is not sent out
# or bounced: it lands in the Maildir of the local user outside (a bounce would come back to the help
# desk's mailbox as a ticket).
# Idempotent; run as root.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
for p in exim4-daemon-light dovecot-pop3d; do
	dpkg -s "$p" >/dev/null 2>&1 || { apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq exim4-daemon-light dovecot-pop3d >/dev/null; break; }
done
: > /etc/dovecot/helpdesk.passwd.new
for u in support customer admin testsupport testcustomer outside; do
	id "$u" >/dev/null 2>&1 || useradd -m -s /usr/sbin/nologin "$u"
	home=$(getent passwd "$u" | cut -d: -f6)
	mkdir -p "$home/Maildir/cur" "$home/Maildir/new" "$home/Maildir/tmp"
	chown -R "$u:$u" "$home/Maildir"
	echo "$u:{PLAIN}$u" >> /etc/dovecot/helpdesk.passwd.new
done
mv /etc/dovecot/helpdesk.passwd.new /etc/dovecot/helpdesk.passwd
cat > /etc/exim4/update-exim4.conf.conf <<'CONF'
dc_eximconfig_configtype='local'
dc_other_hostnames='helpdesk.test'
dc_local_interfaces='127.0.0.1'
dc_readhost=''
dc_relay_domains=''
dc_minimaldns='false'
dc_relay_nets=''
dc_smarthost=''
CFILEMODE='644'
dc_use_split_config='true'
dc_hide_mailname=''
dc_mailname_in_oh='true'
dc_localdelivery='maildir_home'
CONF
cat > /etc/exim4/conf.d/router/160_helpdesk_outside <<'CONF'
helpdesk_outside:
  driver = redirect
  domains = ! +local_domains
  data = outside@helpdesk.test
CONF
cat > /etc/exim4/conf.d/router/950_helpdesk_unknown <<'CONF'
helpdesk_unknown:
  driver = redirect
  local_parts = ! root
  data = outside@helpdesk.test
CONF
# AUTH PLAIN and LOGIN without TLS, checked against the POP3 users and passwords (dovecot's passwd file);
# sending without a login stays allowed.
cat > /etc/exim4/conf.d/auth/20_helpdesk_auth <<'CONF'
helpdesk_plain:
  driver = plaintext
  public_name = PLAIN
  server_prompts = :
  server_condition = ${if eq{\{PLAIN\}$auth3}{${lookup{$auth2}lsearch{/etc/dovecot/helpdesk.passwd}}}}
  server_set_id = $auth2

helpdesk_login:
  driver = plaintext
  public_name = LOGIN
  server_prompts = Username:: : Password::
  server_condition = ${if eq{\{PLAIN\}$auth2}{${lookup{$auth1}lsearch{/etc/dovecot/helpdesk.passwd}}}}
  server_set_id = $auth1
CONF
update-exim4.conf
if ! (exec 3<>/dev/tcp/127.0.0.1/25) 2>/dev/null; then
	/usr/sbin/exim4 -bd -q1m
elif [ -f /run/exim4/exim.pid ]; then
	kill -HUP "$(cat /run/exim4/exim.pid)"
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/110) 2>/dev/null; then
	/usr/sbin/dovecot -c "$here/dovecot.conf"
fi
for i in $(seq 1 20); do
	(exec 3<>/dev/tcp/127.0.0.1/25) 2>/dev/null && (exec 3<>/dev/tcp/127.0.0.1/110) 2>/dev/null && break
	sleep 0.5
done
echo "Mail is running on 127.0.0.1: SMTP 25, POP3 110 (users support, customer, admin, testsupport, testcustomer @helpdesk.test; other domains and unknown users to outside)"
