#!/usr/bin/env python3
"""Mail stand-in for ElreDor (not a real mail server): listens on 127.0.0.1:2525, offers STARTTLS with the
self-signed certificate made by scripts/start.sh, accepts any login, and writes each message it receives as an
.eml file into the mail folder (default run/mail). Nothing is delivered anywhere."""
import asyncio
import os
import ssl
import sys
import time

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import SMTP, AuthResult, LoginPassword

# The site sends some lists (the not-submitted timesheet summary) as one line longer than RFC 5321's 1000
# characters, which a real relay takes; so does this stand-in.
SMTP.line_length_limit = 1 << 20


class SaveToFolder:
    def __init__(self, folder):
        self.folder = folder
        os.makedirs(folder, exist_ok=True)

    async def handle_DATA(self, server, session, envelope):
        name = time.strftime("%Y%m%d-%H%M%S") + "-%06d.eml" % (time.time_ns() // 1000 % 1000000)
        with open(os.path.join(self.folder, name), "wb") as f:
            f.write(("X-Envelope-From: %s\r\nX-Envelope-To: %s\r\n" % (envelope.mail_from, ", ".join(envelope.rcpt_tos))).encode())
            f.write(envelope.original_content or envelope.content)
        return "250 Message accepted"


def accept_any_login(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=isinstance(auth_data, LoginPassword))


def main():
    cert, key, folder = sys.argv[1], sys.argv[2], sys.argv[3] if len(sys.argv) > 3 else "run/mail"
    port = int(os.environ.get("SMTP_PORT", "2525"))
    context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    context.load_cert_chain(cert, key)
    # Mono's TLS client offers only older signature algorithms, which OpenSSL 3's default level refuses.
    context.set_ciphers("DEFAULT:@SECLEVEL=0")
    context.minimum_version = ssl.TLSVersion.TLSv1
    # Mono's TLS client offers only signature algorithms that OpenSSL 3 refuses at its default level.
    context.set_ciphers("DEFAULT:@SECLEVEL=0")
    controller = Controller(SaveToFolder(folder), hostname="127.0.0.1", port=port, tls_context=context,
                            require_starttls=True, authenticator=accept_any_login, auth_require_tls=True)
    controller.start()
    print("mail stand-in listening on 127.0.0.1:%d, writing to %s" % (port, folder), flush=True)
    try:
        asyncio.get_event_loop().run_forever()
    except KeyboardInterrupt:
        pass
    finally:
        controller.stop()


if __name__ == "__main__":
    main()
