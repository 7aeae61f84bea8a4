#!/usr/bin/env python3
# Writes the generated files of the stand-in update server (www/) and of the shipped package
# (src/StreamingAssets/Res/): the compressed ".CP" files (zlib streams, as the native stand-in's
# DecommpressToFile inflates them), the copies of package files the server also lists, the
# server's version.txt (file, version, download length, file length; tab-separated, no header)
# and the resumable-download sample with its MD5. Run it again after changing a listed file.
import hashlib
import os
import shutil
import zlib

HERE = os.path.dirname(os.path.abspath(__file__))
WWW = os.path.join(HERE, "www")
RES = os.path.join(WWW, "res")
PKG = os.path.join(HERE, "..", "..", "src", "StreamingAssets", "Res")

PACK_VERSION = 100001    # the package's Res/GameVersion
SERVER_VERSION = 100002  # the server's res/GameVersion

# Plain contents of the compressed files. The file-pack stand-in serves loose files and does not
# read pack.idx or pack0.dat, so they only carry a line saying which version they are.
PACK_IDX = b"file pack index (stand-in; the native stand-in serves loose files next to it)\n"
PACK_DAT = b"file pack data (stand-in), version %d\n"


def write(path, data):
    with open(path, "wb") as f:
        f.write(data)


def main():
    # The package (version PACK_VERSION).
    write(os.path.join(PKG, "pack.idx.CP"), zlib.compress(PACK_IDX, 9))
    write(os.path.join(PKG, "pack0.dat.CP"), zlib.compress(PACK_DAT % PACK_VERSION, 9))

    # The server: the package's files it lists, then the newer ones.
    for name in ("pack.idx.CP", "copylist.txt", "ui.ab"):
        shutil.copyfile(os.path.join(PKG, name), os.path.join(RES, name))
    write(os.path.join(RES, "pack0.dat.CP"), zlib.compress(PACK_DAT % SERVER_VERSION, 9))

    # (name, version, plain length): files at PACK_VERSION come with the package, the newer ones
    # are downloaded; a ".CP" one is written without the suffix, so its plain length is listed.
    entries = [
        ("pack.idx.CP", PACK_VERSION, len(PACK_IDX)),
        ("copylist.txt", PACK_VERSION, None),
        ("ui.ab", PACK_VERSION, None),
        ("depend.txt", SERVER_VERSION, None),
        ("pack0.dat.CP", SERVER_VERSION, len(PACK_DAT % SERVER_VERSION)),
    ]
    lines = []
    for name, version, plain in entries:
        size = os.path.getsize(os.path.join(RES, name))
        lines.append("%s\t%d\t%d\t%d\n" % (name, version, size, size if plain is None else plain))
    write(os.path.join(RES, "version.txt"), "".join(lines).encode("ascii"))

    # A larger file for the resumable download (FDownloader): several 4096-byte blocks.
    obb = "".join("resumable download sample, line %04d\n" % i for i in range(400)).encode("ascii")
    write(os.path.join(WWW, "obb", "main.obb"), obb)
    write(os.path.join(WWW, "obb", "main.obb.md5"), hashlib.md5(obb).hexdigest().encode("ascii"))


if __name__ == "__main__":
    main()
