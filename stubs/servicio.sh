#!/usr/bin/env bash
# Sustituto del paquete del servicio BBDD_Sync (Servicio.zip), cuyo programa no forma parte de este
# código: un zip con un ejecutable de relleno, BBDD_Sync.exe, que solo lleva su versión de fichero.
#   bash stubs/servicio.sh VERSION DESTINO.zip   crea un paquete con esa versión.
#   bash stubs/servicio.sh   (lo lanza .ci/entorno.sh) crea $DATOS/servicio/Servicio.zip con la versión
#     del programa; si el sc sustituto no tiene el servicio en este equipo lo instala, parado, en
#     $DATOS/servicio/BBDD_Sync (así el login no se para en la oferta de instalación); y apunta los
#     ajustes servicio_paquete_url y servicio_carpeta del programa compilado
#     (src/bin/{Release,Debug}/net48/ImportadorBD.exe) a esos ficheros de este equipo.
set -e
RAIZ=$(cd "$(dirname "$0")/.." && pwd)
paquete() {
  local t; t=$(mktemp -d)
  printf '%s\n' 'using System.Reflection;' "[assembly: AssemblyVersion(\"$1\")]" "[assembly: AssemblyFileVersion(\"$1\")]" \
    'static class Servicio { static void Main() { System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite); } }' > "$t/BBDD_Sync.cs"
  mcs -nologo -out:"$t/BBDD_Sync.exe" "$t/BBDD_Sync.cs" >/dev/null
  mkdir -p "$(dirname "$2")"; rm -f "$2"
  (cd "$t" && python3 -m zipfile -c "$2" BBDD_Sync.exe)
  rm -rf "$t"
}
if [ $# -eq 2 ]; then paquete "$1" "$(realpath -m "$2")"; exit 0; fi

DATOS=${IMPORTADOR_DATOS:-/var/tmp/importador}/servicio
paquete "$(sed -n 's:.*<FileVersion>\(.*\)</FileVersion>.*:\1:p' "$RAIZ/src/ImportadorBD.csproj")" "$DATOS/Servicio.zip"
if ! "$RAIZ/stubs/sc" query BBDD_Sync >/dev/null; then
  mkdir -p "$DATOS/BBDD_Sync" && python3 -m zipfile -e "$DATOS/Servicio.zip" "$DATOS/BBDD_Sync"
  "$RAIZ/stubs/sc" create BBDD_Sync binPath= "$DATOS/BBDD_Sync/BBDD_Sync.exe" start= auto >/dev/null
fi

# Ajustes de usuario del programa: Mono los guarda en <datos locales>/ImportadorBD/
# ImportadorBD.exe_Url_<sha1 de la URL file:// del exe>/user.config.
python3 - "$RAIZ" "$DATOS" <<'PY'
import hashlib, os, sys, xml.etree.ElementTree as ET
raiz, datos = sys.argv[1:]
ajustes = {"servicio_paquete_url": "file://" + datos + "/Servicio.zip", "servicio_carpeta": datos + "/BBDD_Sync"}
base = os.environ.get("XDG_DATA_HOME") or os.path.expanduser("~/.local/share")
for cfg in ("Release", "Debug"):
    url = "file://" + raiz + "/src/bin/" + cfg + "/net48/ImportadorBD.exe"
    f = os.path.join(base, "ImportadorBD", "ImportadorBD.exe_Url_" + hashlib.sha1(url.encode()).hexdigest(), "user.config")
    if os.path.exists(f):
        arbol = ET.parse(f)
    else:
        arbol = ET.ElementTree(ET.fromstring(
            '<configuration><configSections><sectionGroup name="userSettings" type="System.Configuration.UserSettingsGroup, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089">'
            '<section name="ImportadorBD.Presentacion.Properties.Settings" type="System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" requirePermission="false" />'
            '</sectionGroup></configSections><userSettings><ImportadorBD.Presentacion.Properties.Settings /></userSettings></configuration>'))
    seccion = arbol.find("userSettings/ImportadorBD.Presentacion.Properties.Settings")
    for nombre, valor in ajustes.items():
        s = seccion.find("setting[@name='%s']" % nombre)
        if s is None:
            s = ET.SubElement(seccion, "setting", name=nombre, serializeAs="String")
            ET.SubElement(s, "value")
        s.find("value").text = valor
    os.makedirs(os.path.dirname(f), exist_ok=True)
    arbol.write(f, encoding="utf-8", xml_declaration=True)
PY
