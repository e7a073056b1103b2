#!/usr/bin/env bash
cd "$(dirname "$0")/.."
t=$(mktemp -d); mkdir $t/xml; p=src/ConsolaDescargaSAT/ConsolaDescargaSAT
python3 stubs/sat.py $t/xml 8791 2>/dev/null & trap "kill $!; rm -rf $t" EXIT
export DESCARGASAT_URL=http://127.0.0.1:8791/
openssl req -x509 -newkey rsa:2048 -noenc -keyout $t/k -subj /CN=P -outform DER -out $t/c 2>/dev/null
openssl pkcs8 -topk8 -in $t/k -outform DER -out $t/k.key -passout pass:clave
cfdi() { echo "<c:Comprobante xmlns:c=\"cfd/4\" Fecha=\"$2T09:00:00\"><c:Emisor Rfc=\"$3\"/><c:Receptor Rfc=\"$4\"/></c:Comprobante>" >$t/xml/$1.xml; }
cfdi a 2026-01-01 AAA XXX
cfdi b 2026-01-31 AAA XXX
cfdi c 2026-02-01 AAA XXX
cfdi d 2026-01-15 XXX AAA
dotnet build -v q $p >/dev/null || exit 1
descarga() { dotnet run --no-build --project $p -- $t/c $t/k.key $1 AAA 1 "" $t/d 2026-01-01 2026-01-31 >/dev/null; }
bien=0; mal=0
prueba() { if eval "$2"; then bien=$((bien+1)); else mal=$((mal+1)); echo "falla: $1"; fi; }
descarga clave
prueba descarga '[ "$(ls $t/d)" = "$(printf "a.xml\nb.xml")" ] && cmp $t/d/b.xml $t/xml/b.xml'
descarga otra
prueba error '[ -s $t/d/errores.txt ]'
echo "$bien passed, $mal failed"
[ $mal = 0 ]
