#!/bin/bash
# Inicia el stand-in (stubs/Servidor.cs) en 127.0.0.1, apunta las cuatro direcciones del .config del
# exe compilado a el, corre el programa con el archivo dado y detiene el stand-in al terminar.
# Si ya hay un stand-in escuchando en el puerto, usa ese y lo deja corriendo.
# Uso: bash stubs/iniciar.sh <ruta completa del archivo>   (PUERTO=... cambia el puerto, 8731)
raiz=$(cd "$(dirname "$0")/.." && pwd)
puerto=${PUERTO:-8731}
dotnet build "$raiz/src" -nologo -v q > /dev/null || exit 1
dotnet build "$raiz/stubs" -nologo -v q > /dev/null || exit 1
exe="$raiz/src/bin/Debug/net48/InterfaceWAdvanced.exe"
url="http://127.0.0.1:$puerto"
apuntar() { sed -i "s#key=\"$1\" value=\"[^\"]*\"#key=\"$1\" value=\"$2\"#" "$exe.config"; }
apuntar HostAuth "$url/"; apuntar HostApi "$url/"; apuntar HostMongo "$url/mongo/"; apuntar HostS4 "$url"
if (echo > /dev/tcp/127.0.0.1/$puerto) 2>/dev/null; then
    echo "Se usa el stand-in que ya escucha en $url (no se detiene al terminar)"
else
    mono "$raiz/stubs/bin/Debug/net48/Servidor.exe" "$puerto" > "$raiz/stubs/servidor.log" 2>&1 &
    servidor=$!
    trap 'kill $servidor 2>/dev/null' EXIT
    until grep -q Escuchando "$raiz/stubs/servidor.log"; do
        kill -0 $servidor 2>/dev/null || { cat "$raiz/stubs/servidor.log"; exit 1; }
        sleep 0.2
    done
fi
mono "$exe" "$@"
estado=$?
echo "Log del programa: $(dirname "$exe")/InterfaceWAdvanced.log; del stand-in: $raiz/stubs/servidor.log"
exit $estado
