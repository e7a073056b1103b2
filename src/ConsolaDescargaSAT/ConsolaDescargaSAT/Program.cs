/*
 * Runs a console bulk download from the SAT: it clears the folder given as the seventh argument,
 * then starts a one-second timer that redraws the count of files in that folder. It then calls
 * SolicitarDescargaMasivaSAT with the arguments and writes any returned error text to errores.txt
 * in that folder.
 */
using VelleLio.DescargaSAT;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace ConsolaDescargaSAT
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.Write("Iniciando descarga, espere un momento por favor.");
            DescargaSAT d = new DescargaSAT();
            bool descargando = false;
            // The same folder is passed again as the tenth download argument; fewer than seven
            // arguments throws here.
            String rutaDesc = args[6];
            //Borra los xml que ya tenga la carpeta.
            try
            {
                if (Directory.Exists(rutaDesc)) Directory.Delete(rutaDesc, true);
            }
            catch
            {
                // Retries the delete once; a second failure is not caught and ends Main.
                if (Directory.Exists(rutaDesc)) Directory.Delete(rutaDesc, true);
            }
            descargando = true;
            Timer tmr = null;
            tmr = new Timer(_ =>
            {
                if (descargando)
                {
                    if (Directory.Exists(rutaDesc))
                    {
                        try
                        {
                            int xmlDescargados = Directory.GetFiles(rutaDesc).Count();
                            // The "#,##" format turns zero into an empty string, so the message
                            // substitutes "0"; 1234 files prints "1,234".
                            string total = xmlDescargados.ToString("#,##");
                            Console.Clear();
                            Console.Write("Leyendo carpeta de descargas...\n");
                            Console.Write(String.Format("Xml´s descargados desde el SAT: {0}",
                                (String.IsNullOrEmpty(total)) ? "0" : total));
                        }
                        catch { }
                    }
                }
                else
                {
                    // Both -1 values equal Timeout.Infinite, which stops further ticks.
                    tmr.Change(-1, -1);
                }
            }, null, 0, 1000);

            // Int32.Parse throws on non-numeric text, before anything is written.
            String errores = d.SolicitarDescargaMasivaSAT(args[0], args[1], args[2], args[3],
                Int32.Parse(args[4]), 0, 0, 0, args[5], args[6], args[7], args[8]);
            if (!String.IsNullOrEmpty(errores))
            {
                if (Directory.Exists(rutaDesc))
                {
                    File.WriteAllText(Path.Combine(rutaDesc, "errores.txt"), errores, Encoding.Unicode);
                }
                else
                {
                    // The folder may be missing if the download never created it.
                    Directory.CreateDirectory(rutaDesc);
                    File.WriteAllText(Path.Combine(rutaDesc, "errores.txt"), errores, Encoding.Unicode);
                }
            }
            descargando = false;
        }
    }
}
