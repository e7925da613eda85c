#!/usr/bin/env python3
# Stand-in for the Radiance programs of the annual irradiance (DDS) run, which this machine lacks:
# epw2wea, gendaymtx, rfluxmtx, dctimestep and rmtxop (the wrappers beside this file call it with
# the program's name first). Each logs its command line to stderr and does a plain version of the
# real work on the real file formats:
#   epw2wea     EPW -> WEA (month day hour DNI DHI), as the real one.
#   gendaymtx   WEA -> sky matrix over the ground + Tregenza's 145 patches (-m 1): uniform diffuse
#               sky DHI/pi, the sun's DNI in the patch holding it, the ground at rho*GHI/pi
#               (-d: sun only, -s: sky only).
#   rfluxmtx    sensors (stdin) x receiver bins: each bin's solid angle times its cosine to the
#               sensor normal; a bin whose central ray hits a scene polygon is blocked and, with
#               -ab >= 2, replaced by that polygon's one-bounce reflection of the sky it faces.
#   dctimestep  coefficient matrix x sky matrix.
#   rmtxop      -c weights the components into one.
import math
import os
import sys

sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))
from standin_weather import read_epw, day_of_year, sun_vector  # noqa: E402

BANDS = [30, 30, 24, 24, 18, 12, 6, 1]  # Tregenza patches per 12-degree altitude band, zenith last


def log(name, args):
    sys.stderr.write("[stand-in %s] %s (in %s)\n" % (name, " ".join(args), os.getcwd()))


def tregenza():
    """(direction, solid angle) of the 145 sky patches."""
    patches = []
    for b, n in enumerate(BANDS):
        lo, hi = math.radians(12 * b), math.radians(min(90, 12 * b + 12))
        alt = math.radians(12 * b + 6) if b < 7 else math.pi / 2
        omega = 2 * math.pi / n * (math.sin(hi) - math.sin(lo))
        for k in range(n):
            az = 2 * math.pi * k / n
            patches.append(((math.cos(alt) * math.sin(az), math.cos(alt) * math.cos(az), math.sin(alt)), omega))
    return patches


def patch_of(v):
    alt = math.degrees(math.asin(max(-1.0, min(1.0, v[2]))))
    b = min(7, int(alt // 12))
    if b == 7:
        return 144
    n = BANDS[b]
    az = math.degrees(math.atan2(v[0], v[1])) % 360
    return sum(BANDS[:b]) + int((az + 180.0 / n) // (360.0 / n)) % n


def write_matrix(out, cmd, rows, ncols, ncomp):
    out.write("#?RADIANCE\n%s\nNROWS=%d\nNCOLS=%d\nNCOMP=%d\nFORMAT=ascii\n\n" % (cmd, len(rows), ncols, ncomp))
    for r in rows:
        out.write("\t".join("%.6g" % x for x in r))
        out.write("\n")


def read_matrix(path):
    """(nrows, ncols, ncomp, flat values) of an ascii Radiance matrix."""
    f = sys.stdin if path == "-" else open(path)
    text = f.read()
    head, _, body = text.partition("\n\n") if text.startswith("#?RADIANCE") else ("", "", text)
    dims = {}
    for line in head.splitlines():
        if "=" in line:
            k, v = line.split("=", 1)
            dims[k.strip()] = v.strip()
    vals = [float(x) for x in body.split()]
    ncomp = int(dims.get("NCOMP", 1))
    nrows = int(dims.get("NROWS", 1))
    ncols = int(dims.get("NCOLS", len(vals) // max(1, nrows * ncomp)))
    return nrows, ncols, ncomp, vals


def epw2wea(args):
    site, rows = read_epw(args[0])
    with open(args[1], "w") as f:
        f.write("place %s\nlatitude %.3f\nlongitude %.3f\ntime_zone %.1f\nsite_elevation %.1f\n"
                "weather_data_file_units 1\n" % (site["place"], site["lat"], -site["lon"], -15 * site["tz"], site["elev"]))
        for r in rows:
            f.write("%d %d %.3f %s %s\n" % (int(r[1]), int(r[2]), int(r[3]) - 0.5, r[14], r[15]))


def gendaymtx(args):
    sun_only = "-d" in args
    sky_only = "-s" in args
    rho = 0.2
    if "-g" in args:
        i = args.index("-g")
        rho = sum(float(x) for x in args[i + 1:i + 4]) / 3
    wea = [a for a in args if not a.startswith("-") and not _is_number(a)][-1]
    head, data = {}, []
    for line in open(wea):
        p = line.split()
        if not p:
            continue
        if _is_number(p[0]):
            data.append([float(x) for x in p])
        else:
            head[p[0]] = p[1] if len(p) > 1 else ""
    lat, lon, tz = float(head["latitude"]), -float(head["longitude"]), -float(head["time_zone"]) / 15
    patches = tregenza()
    cols = []
    for month, day, hour, dni, dhi in data:
        s = sun_vector(lat, lon, tz, day_of_year(int(month), int(day)), hour)
        col = [0.0] * 146
        if not sun_only:
            col[0] = rho * (dni * max(0.0, s[2]) + dhi) / math.pi
            for p in range(145):
                col[1 + p] = dhi / math.pi
        if not sky_only and s[2] > 0 and dni > 0:
            p = patch_of(s)
            col[1 + p] += dni / patches[p][1]
        cols.append(col)
    rows = [[v for c in cols for v in (c[r], c[r], c[r])] for r in range(146)]
    write_matrix(sys.stdout, "gendaymtx " + " ".join(args), rows, len(cols), 3)


def _is_number(s):
    try:
        float(s)
        return True
    except ValueError:
        return False


def read_scene(paths):
    """Polygons (vertices, reflectance) of .rad files; materials are read for their grey reflectance."""
    refl, polys = {}, []
    for path in paths:
        toks = []
        for line in open(path):
            line = line.strip()
            if line and not line.startswith("#") and not line.startswith("!"):
                toks.extend(line.split())
        i = 0
        while i + 3 <= len(toks):
            mod, typ, ident = toks[i:i + 3]
            i += 3
            ns = int(toks[i]); i += 1 + ns
            ni = int(toks[i]); i += 1 + ni
            nr = int(toks[i]); reals = [float(x) for x in toks[i + 1:i + 1 + nr]]; i += 1 + nr
            if typ == "polygon":
                verts = [tuple(reals[k:k + 3]) for k in range(0, len(reals) - 2, 3)]
                polys.append((verts, refl.get(mod, 0.0)))
            elif typ in ("plastic", "metal", "trans") and len(reals) >= 3:
                refl[ident] = 0.265 * reals[0] + 0.670 * reals[1] + 0.065 * reals[2]
    return polys


def _sub(a, b): return (a[0] - b[0], a[1] - b[1], a[2] - b[2])
def _dot(a, b): return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]
def _cross(a, b): return (a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0])


def first_hit(o, d, polys):
    """Index of the nearest polygon the ray o + t d (t > 0) hits, or None (Moller-Trumbore on a fan)."""
    best, hit = float("inf"), None
    for idx, (v, _) in enumerate(polys):
        for k in range(1, len(v) - 1):
            e1, e2 = _sub(v[k], v[0]), _sub(v[k + 1], v[0])
            p = _cross(d, e2)
            det = _dot(e1, p)
            if abs(det) < 1e-12:
                continue
            s = _sub(o, v[0])
            u = _dot(s, p) / det
            if u < 0 or u > 1:
                continue
            q = _cross(s, e1)
            w = _dot(d, q) / det
            if w < 0 or u + w > 1:
                continue
            t = _dot(e2, q) / det
            if 1e-6 < t < best:
                best, hit = t, idx
    return hit


def rfluxmtx(args):
    opts, i = {}, 0
    with_value = {"-y", "-ab", "-ad", "-lw", "-n", "-aa", "-ar", "-as", "-c", "-x", "-lr", "-dj", "-ds", "-dt", "-dc", "-st", "-ss"}
    while i < len(args) and args[i] != "-":
        if args[i] in with_value:
            opts[args[i]] = args[i + 1]
            i += 2
        else:
            i += 1
    receiver, scene = args[i + 1], args[i + 2:]
    bins = []  # ("ground", None) or ("sky", patch index)
    for line in open(receiver):
        if line.startswith("#@rfluxmtx"):
            h = [t for t in line.split() if t.startswith("h=")][0][2:]
            if h == "u" and not bins:
                bins.append(("ground", None))
            elif h.startswith("r"):
                bins.extend(("sky", p) for p in range(145))
    ab = int(opts.get("-ab", "1"))
    patches = tregenza()
    polys = read_scene(scene)
    sensors = [[float(x) for x in l.split()] for l in sys.stdin if l.strip()]
    n = int(opts.get("-y", len(sensors)))

    def sky_seen(normal):
        """Coefficients of every bin for an unobstructed plane facing `normal`."""
        return [math.pi * (1 - normal[2]) / 2 if kind == "ground" else patches[p][1] * max(0.0, _dot(normal, patches[p][0]))
                for kind, p in bins]

    reflected = {}
    rows = []
    for s in sensors[:n]:
        o, nrm = tuple(s[:3]), tuple(s[3:6])
        dc = [0.0] * len(bins)
        for b, (kind, p) in enumerate(bins):
            if kind == "ground":
                dc[b] += math.pi * (1 - nrm[2]) / 2
                continue
            d, omega = patches[p]
            c = omega * max(0.0, _dot(nrm, d))
            if c == 0:
                continue
            hit = first_hit((o[0] + d[0] * 1e-4, o[1] + d[1] * 1e-4, o[2] + d[2] * 1e-4), d, polys)
            if hit is None:
                dc[b] += c
            elif ab >= 2 and polys[hit][1] > 0:
                if hit not in reflected:
                    v = polys[hit][0]
                    hn = _cross(_sub(v[1], v[0]), _sub(v[2], v[0]))
                    ln = math.sqrt(_dot(hn, hn)) or 1.0
                    hn = tuple(x / ln for x in hn)
                    if _dot(hn, d) > 0:  # face the sensor
                        hn = tuple(-x for x in hn)
                    reflected[hit] = sky_seen(hn)
                rho = polys[hit][1]
                for q, r in enumerate(reflected[hit]):
                    dc[q] += c * rho / math.pi * r
        rows.append([v for x in dc for v in (x, x, x)])
    write_matrix(sys.stdout, "rfluxmtx " + " ".join(args), rows, len(bins), 3)


def dctimestep(args):
    files = [a for a in args if not a.startswith("-")]
    dr, dcols, dcomp, dc = read_matrix(files[0])
    sr, hours, scomp, sky = read_matrix(files[1])
    rows = []
    for i in range(dr):
        out = [[0.0] * hours for _ in range(dcomp)]
        for p in range(min(dcols, sr)):
            for c in range(dcomp):
                w = dc[(i * dcols + p) * dcomp + c]
                if w == 0:
                    continue
                col = sky[p * hours * scomp + c: (p + 1) * hours * scomp: scomp]
                out[c] = [a + w * b for a, b in zip(out[c], col)]
        rows.append([out[c][h] for h in range(hours) for c in range(dcomp)])
    write_matrix(sys.stdout, "dctimestep " + " ".join(args), rows, hours, dcomp)


def rmtxop(args):
    weights, src, i = None, "-", 0
    while i < len(args):
        if args[i] == "-c":
            weights, i = [], i + 1
            while i < len(args) and _is_number(args[i]):
                weights.append(float(args[i]))
                i += 1
            continue
        if not args[i].startswith("-f") and (args[i] == "-" or not args[i].startswith("-")):
            src = args[i]
        i += 1
    nrows, ncols, ncomp, vals = read_matrix(src)
    weights = weights or [1.0] * ncomp
    rows = [[sum(weights[c] * vals[(r * ncols + h) * ncomp + c] for c in range(ncomp)) for h in range(ncols)]
            for r in range(nrows)]
    write_matrix(sys.stdout, "rmtxop " + " ".join(args), rows, ncols, 1)


if __name__ == "__main__":
    name, rest = sys.argv[1], sys.argv[2:]
    log(name, rest)
    {"epw2wea": epw2wea, "gendaymtx": gendaymtx, "rfluxmtx": rfluxmtx,
     "dctimestep": dctimestep, "rmtxop": rmtxop}[name](rest)
