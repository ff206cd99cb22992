#!/bin/sh
# Stand-in for the web server's virtual-directory script (mkwebdir.vbs) that the installer
# starts: it makes no directory, it reports the one it is asked to make. As rmwebdir.vbs (a link to
# this file) it stands in for the script that uninstall starts to remove one, and reports that.
# Arguments as the installer gives them: -c <computer> -w <site> -v <folder>
while [ $# -gt 0 ]; do
	case "$1" in
		-c) computer="$2"; shift ;;
		-w) site="$2"; shift ;;
		-v) folder="$2"; shift ;;
	esac
	shift
done
case "$0" in
	*rmwebdir*) echo "rmwebdir: removes the virtual directory for \"$folder\" on $computer, site $site" ;;
	*) echo "mkwebdir: virtual directory for \"$folder\" on $computer, site $site" ;;
esac
