/*
 * Defines the Nancy routes of the service, and every request is logged before its route runs.
 * /prueba_post echoes the CodBarras form field as JSON, and /test reports as HTML whether
 * FrontOffice is still starting. Two GET routes restart or shut down the service after a short
 * delay, once they have answered 200 OK.
 */
using System;
using System.IO;
using Nancy;
using System.Windows.Forms;
using Lantavia.fo;
using System.Threading;

namespace FrontOfficeService
{
    public class ModuloNancy : NancyModule
    {

        public ModuloNancy()
        {
          
            

            this.Before += ctx =>
             {
                 LANTAVIASingleton.Instance.Log(ctx.Request.Method + " " + ctx.Request.Url);
                 // Nancy runs the route only when a Before hook returns null; returning the
                 // context's current response, normally still empty at this point, lets the
                 // request through.
                 return ctx.Response;
             };
            this.After += ctx =>
             {                 
             };

            Post["/prueba_post"] = x =>
            {

                String codBarras = Request.Form.CodBarras;
                
                return Response.AsJson(new { ok = true, data = codBarras });
            };

            
            Get["/test"] = x =>
            {
                String html = "FrontOffice iniciando: " + LANTAVIASingleton.Instance.FrontOfficeIniciando();                
                return html.ToHtml();
            };

            Get["/ReiniciarServicios"] = x =>
            {
                // A one-shot timer (its period is Infinite) fires after 500 ms, so the 200 OK goes
                // out before the restart stops the host serving it.
                System.Threading.Timer timer = new System.Threading.Timer(o =>
                {
                    Program.ReiniciarServicio();
                }, null, 500, System.Threading.Timeout.Infinite);                

                return HttpStatusCode.OK;
            };

            Get["/PararFrontOfficeService"] = x =>
            {
                // The same 500 ms one-shot delay lets the reply leave before the application is
                // closed.
                System.Threading.Timer timer = new System.Threading.Timer(o =>
                {
                    Program.Cerrar();
                    Application.ExitThread();
                    Application.Exit();

                }, null, 500, System.Threading.Timeout.Infinite);
                

                return HttpStatusCode.OK;
            };
        }

        private string creaArchivoBat(string cmdLine)
        {
            // Writes the single command line to tmp\bat1.bat beside the executable, creating the
            // folder if needed and overwriting any earlier file, then returns the file's full
            // path.
            string pathApp = System.IO.Directory.GetParent(System.Windows.Forms.Application.ExecutablePath).FullName + "\\tmp";
            if (!System.IO.Directory.Exists(pathApp)) System.IO.Directory.CreateDirectory(pathApp);
            string filePath = pathApp + "\\bat1.bat";
            using (StreamWriter sw = new StreamWriter(filePath, false))
            {
                sw.WriteLine(cmdLine);
                sw.Flush();
                sw.Close();
            }
            return filePath;
        }

        

        private dynamic pruebaPost(dynamic x)
        {
            String codBarras = Request.Form.CodBarras;
            return Response.AsJson(new { ok = true, data = codBarras });
        }
    }
}
