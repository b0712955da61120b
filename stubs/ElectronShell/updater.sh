#!/bin/sh
# Plain stand-in for the updater program that update-app-now starts: it records how it was
# started, its own path and then each argument on a line of its own.
log="$(dirname "$0")/updater.log"
echo "$0" >> "$log"
for argument in "$@"; do echo "$argument" >> "$log"; done
