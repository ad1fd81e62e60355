#!/usr/bin/env bash
# Stand-in for the AWS CLI's Windows program, C:\Program Files\Amazon\AWSCLI\AWS.exe: hands its
# arguments to the real aws command, at AWS_ENDPOINT_URL (moto_server here) when that is set.
# A file that it writes to a Windows path C:\dir\file lands in the working directory under that
# literal name, which Mono's FileInfo reads; it is linked as C:/dir/file too, where Mono's
# File.OpenRead looks under MONO_IOMAP.
aws ${AWS_ENDPOINT_URL:+--endpoint-url "$AWS_ENDPOINT_URL"} "$@" || exit
for arg in "$@"; do
    case "$arg" in
    [A-Za-z]:\\*)
        if [ -f "$arg" ]; then
            mkdir -p "$(dirname "${arg//\\//}")" && ln -f "$arg" "${arg//\\//}"
        fi
        ;;
    esac
done
