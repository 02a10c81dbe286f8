#!/usr/bin/env python3
"""A local SMTP receiver for runs and tests: the site mails through the SMTP host that a section's
settings name, on port 25. This takes every mail on the given address and writes it, as received,
to a new numbered file in the mail folder.

    python3 receiver.py --host 127.0.0.1 --port 25 --folder /var/tmp/magsite/mail
"""
import argparse
import asyncore
import os
import smtpd


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=25)
    parser.add_argument("--folder", required=True)
    args = parser.parse_args()
    os.makedirs(args.folder, exist_ok=True)

    class Receiver(smtpd.SMTPServer):
        def process_message(self, peer, mailfrom, rcpttos, data, **kwargs):
            number = len(os.listdir(args.folder)) + 1
            with open(os.path.join(args.folder, "%04d.eml" % number), "wb") as mail:
                mail.write(data)

    Receiver((args.host, args.port), None, decode_data=False)
    asyncore.loop()


if __name__ == "__main__":
    main()
