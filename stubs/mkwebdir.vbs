#!/bin/sh
# Stand-in for the web server's virtual-directory script (mkwebdir.vbs) that the installer
# starts: it makes no directory, it reports the one it is asked to make.
# Arguments as the installer gives them: -c <computer> -w <site> -v <folder>
while [ $# -gt 0 ]; do
	case "$1" in
		-c) computer="$2"; shift ;;
		-w) site="$2"; shift ;;
		-v) folder="$2"; shift ;;
	esac
	shift
done
echo "mkwebdir: virtual directory for \"$folder\" on $computer, site $site"
