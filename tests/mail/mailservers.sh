#!/usr/bin/env bash
# Mail servers for the e-mail tests, on loopback: Dovecot (IMAP with IDLE, SMTP submission with AUTH, LMTP delivery)
# and OpenSMTPD (the relay that the submission service hands mail to; it delivers into Dovecot's mailboxes over LMTP).
# Users and passwords: DIR/users, "name@domain:{PLAIN}password" a line.
#   mailservers.sh start DIR IMAPPORT SUBMISSIONPORT SMTPPORT LMTPPORT
#   mailservers.sh stop DIR
set -e
D=$2
if [ "$1" = stop ]; then
  [ -f "$D/run/master.pid" ] && kill "$(cat "$D/run/master.pid")" || true
  pkill -f "smtpd -f $D/smtpd.conf" || true
  exit 0
fi
IMAP=$3; SUB=$4; SMTP=$5; LMTP=$6
mkdir -p "$D/run" "$D/state" "$D/mail"
chown mail:mail "$D/mail"
cat > "$D/dovecot.conf" <<CONF
base_dir = $D/run
state_dir = $D/state
log_path = $D/dovecot.log
protocols = imap lmtp submission
listen = 127.0.0.1
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login
first_valid_uid = 1
mail_location = maildir:$D/mail/%u
hostname = localhost
submission_relay_host = 127.0.0.1
submission_relay_port = $SMTP
passdb {
  driver = passwd-file
  args = scheme=PLAIN username_format=%u $D/users
}
userdb {
  driver = static
  args = uid=mail gid=mail home=$D/mail/%u
}
service imap-login {
  inet_listener imap {
    address = 127.0.0.1
    port = $IMAP
  }
  inet_listener imaps {
    port = 0
  }
}
service submission-login {
  inet_listener submission {
    address = 127.0.0.1
    port = $SUB
  }
}
service lmtp {
  inet_listener lmtp {
    address = 127.0.0.1
    port = $LMTP
  }
}
CONF
cat > "$D/smtpd.conf" <<CONF
listen on 127.0.0.1 port $SMTP
action "deliver" lmtp "127.0.0.1:$LMTP" rcpt-to virtual { "@" = mail }
match from any for any action "deliver"
CONF
chmod 600 "$D/smtpd.conf"
dovecot -c "$D/dovecot.conf"
smtpd -f "$D/smtpd.conf"
