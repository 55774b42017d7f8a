# jumper_inbox.py: the script that the setup installs beside Jumper.exe. Nothing here runs it,
# so it only exits.
raise SystemExit(0)
