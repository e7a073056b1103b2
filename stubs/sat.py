# Sustituto del servicio de descarga masiva del SAT; no verifica la firma de la FIEL.
import io, os, sys, zipfile, xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import unquote

class Sat(BaseHTTPRequestHandler):
    def do_GET(self):
        v = [unquote(x) for x in self.path.split('?', 1)[1].split('&')]
        datos = io.BytesIO()
        with zipfile.ZipFile(datos, 'w') as z:
            for n in os.listdir(sys.argv[1]):
                ruta = os.path.join(sys.argv[1], n)
                raiz = ET.parse(ruta).getroot()
                emisor, receptor = raiz.find('{*}Emisor').get('Rfc'), raiz.find('{*}Receptor').get('Rfc')
                propio, otro = (emisor, receptor) if v[4] == '1' else (receptor, emisor)
                if (v[9] <= raiz.get('Fecha')[:10] <= v[10]
                        and propio == v[3] and v[8] in ('', otro)):
                    z.write(ruta, n)
        self.send_response(200)
        self.end_headers()
        self.wfile.write(datos.getvalue())

HTTPServer(('127.0.0.1', int(sys.argv[2])), Sat).serve_forever()
