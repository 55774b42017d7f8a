# jumper_inbox.py: the script that the setup installs beside Jumper.exe. Nothing calls it yet, so
# it does nothing and exits.
raise SystemExit(0)
