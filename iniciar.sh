#!/usr/bin/env bash
# Compila y arranca el servicio: ServidorSql (reemplazo de SQL Server), el servicio en fastcgi-mono-server4 y nginx delante.
# Responde SOAP en http://127.0.0.1:8080/ServicioHomeland.svc hasta Ctrl-C. Registros y base de datos en ejecucion/.
set -euo pipefail
raiz=$(cd "$(dirname "$0")" && pwd)
servicio="$raiz/src/CysaRia"
ejecucion="$raiz/ejecucion"
mkdir -p "$ejecucion"

dotnet build "$servicio/Servicios_Homeland.csproj"
dotnet build "$raiz/stubs/ServidorSql/ServidorSql.csproj"

trap 'kill $(jobs -p) 2>/dev/null' EXIT
puerto=$(grep -o 'Data Source=127.0.0.1,[0-9]*' "$servicio/Web.config" | cut -d, -f2)
dotnet "$raiz/stubs/ServidorSql/bin/ServidorSql.dll" "$puerto" "$ejecucion/homeland.db" "$raiz/db/Homeland.sql" > "$ejecucion/servidorsql.log" 2>&1 &
fastcgi-mono-server4 /applications=/:"$servicio" /socket=tcp:127.0.0.1:9000 > "$ejecucion/servicio.log" 2>&1 &

cat > "$ejecucion/nginx.conf" <<CONF
daemon off;
pid $ejecucion/nginx.pid;
error_log $ejecucion/nginx.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        root $servicio;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
echo "Servicio en http://127.0.0.1:8080/ServicioHomeland.svc"
nginx -c "$ejecucion/nginx.conf"
