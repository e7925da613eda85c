#!/usr/bin/env bash
# build.sh deps | build | test | host <definition>
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
# The stand-ins for the programs the plug-ins run (docker, the OpenFOAM tools, Radiance, EnergyPlus).
export PATH="$PWD/stubs/bin:$PATH"
deps() {
  local need=()
  command -v mono >/dev/null || need+=(mono-complete)
  [ -e /usr/lib/libgdiplus.so ] || [ -e /usr/lib/libgdiplus.so.0 ] || ls /usr/lib/*/libgdiplus.so* >/dev/null 2>&1 || need+=(libgdiplus)
  command -v gmsh >/dev/null || need+=(gmsh)
  command -v xvfb-run >/dev/null || need+=(xvfb xauth)
  command -v python3 >/dev/null || need+=(python3)
  if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
  fi
}
# Debian's gmsh where GmshManager.GetGmshPath looks (<application data>/<folder the code names>/Bin/gmsh): its binary
# under the name the code runs and, as an install there holds, the library beside it.
gmsh_link() {
  local d="${XDG_CONFIG_HOME:-$HOME/.config}/$(sed -n 's/.*"\([^"]*\)", "Bin", "gmsh");/\1/p' 001_OutdoorPlus/src/GmshManager.cs)/Bin/gmsh"
  command -v gmsh >/dev/null || return 0
  mkdir -p "$d" && ln -sf "$(command -v gmsh)" "$d/gmsh.exe"
  ln -sf "$(ldd "$(command -v gmsh)" | awk '/libgmsh/ {print $3}')" "$d/gmsh.dll"
}
# The OpenFOAM tools and the solver: links to the one OpenFOAM stand-in.
tools() {
  for t in blockMesh calcLAI changeDictionary checkMesh createPatch decomposePar extrudeMesh faceAgglomerate \
      foamToSurface mpirun postProcess reconstructPar setFields snappyHexMesh solarRayTracingGen surfaceFeatures \
      topoSet urbanMicroclimateFoam viewFactorsGen; do
    [ -e "stubs/bin/$t" ] || ln -s openfoam "stubs/bin/$t"
  done
}
# Mono's Windows Forms (the host's context menus) needs an X display: a virtual one where there is none.
x() { if [ -n "${DISPLAY:-}" ] || ! command -v xvfb-run >/dev/null; then "$@"; else xvfb-run -a "$@"; fi; }
case "${1:-test}" in
  deps) deps; gmsh_link ;;
  build) deps; gmsh_link; tools; dotnet build Microclimate.sln ;;
  test) deps; gmsh_link; HOME=/tmp/microclimate-tests/home gmsh_link; tools; x dotnet test Microclimate.sln ;;
  host) gmsh_link; tools; dotnet build example/Example.csproj -v q -nologo 1>&2; x mono example/bin/Debug/Host.exe "$2" ;;
  *) echo "usage: build.sh deps|build|test|host <definition>"; exit 2 ;;
esac
