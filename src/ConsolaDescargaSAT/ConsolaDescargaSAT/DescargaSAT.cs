/*
 * Authenticates with an encrypted PKCS#8 private key by signing the current UTC time. It sends the
 * certificate, timestamp, signature and filter values as one query string, then unzips the
 * response stream into the target folder. Success returns an empty string, and any failure returns
 * the exception message.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace VelleLio.DescargaSAT
{
    public class DescargaSAT
    {
        public String SolicitarDescargaMasivaSAT(String rutaCer, String rutaKey, String contrasena, String rfc, int tipo, int estado, int tipoComprobante, int complemento, String rfcTercero, String rutaDescarga, String fechaInicial, String fechaFinal)
        {
            try
            {
                //Abre la FIEL y firma la fecha para autenticarse.
                RSA llave = RSA.Create();
                // The password decrypts the key file, so a wrong password or a file that is not
                // PKCS#8 throws and ends in the catch.
                llave.ImportEncryptedPkcs8PrivateKey(contrasena, File.ReadAllBytes(rutaKey), out _);
                String fecha = DateTime.UtcNow.ToString("o");
                // These exact timestamp characters are signed and also sent, so the two must stay
                // identical.
                byte[] firma = llave.SignData(Encoding.UTF8.GetBytes(fecha), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                String url = Environment.GetEnvironmentVariable("DESCARGASAT_URL") ?? "https://cfdidescargamasivasolicitud.clouda.sat.gob.mx/";
                // Values are joined by position with no names, so their order is the format. Only
                // the base64 parts are URL-escaped.
                String consulta = String.Join("&", Uri.EscapeDataString(Convert.ToBase64String(File.ReadAllBytes(rutaCer))), fecha, Uri.EscapeDataString(Convert.ToBase64String(firma)), rfc, tipo, estado, tipoComprobante, complemento, rfcTercero, fechaInicial, fechaFinal);
                //El SAT responde con un zip de los xml.
                ZipFile.ExtractToDirectory(new HttpClient().GetStreamAsync(url + "?" + consulta).Result, rutaDescarga, true);
                return "";
            }
            catch (Exception ex)
            {
                // Errors are returned rather than thrown, so callers detect failure by a non-empty
                // result.
                return ex.Message;
            }
        }
    }
}
