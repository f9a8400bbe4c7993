/*
 * Hosts a window that starts and stops the Nancy host and the FrontOffice socket starter, and
 * shows a timestamped log with the newest entry on top. Start runs IniciaServicio on a background
 * thread, while stop runs on the caller's thread. The Bloqueado and iniciado flags decide which of
 * the Start and Stop buttons are enabled. Log can be called from any thread because it moves
 * itself onto the UI thread. When the user closes the window it only hides, and clicking the tray
 * icon shows it again.
 */
using System;
using System.Windows.Forms;
using Nancy.Hosting.Self;
using Lantavia.fo;
using Microsoft.Win32;
using FrontOfficeService.Services.Cashguard;
using System.Collections.Generic;

namespace FrontOfficeService
{
    public partial class FormConfig : Form
    {
        /// <summary>
        /// Set by the caller before starting; every use checks for null, so either host may be
        /// absent.
        /// </summary>
        public NancyHost nancyHost { get; set; }
        public FrontOfficeSocketStarter frontOffice { get; set; }
        /// <summary>
        /// While true, establecerBotonesActivos disables both Start and Stop; it stays true for the
        /// duration of a start or a stop.
        /// </summary>
        public bool Bloqueado { get; set; }
        bool iniciado = false;

        /// <summary>
        /// FrontOfficeSocketStarter.Start sets this for its duration so that its connection
        /// messages also appear as tray balloons.
        /// </summary>
        public bool MostrarBocadilloLog = false;

        public FormConfig()
        {
            InitializeComponent();
            // Disposal stops the hosts, while a close by the user only hides the window, as
            // FormConfig_FormClosing decides.
            this.Disposed += new EventHandler(FormConfig_Disposed);
            this.FormClosing += new FormClosingEventHandler(FormConfig_FormClosing);
        }

        private void FormConfig_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close by the user is cancelled, which leaves the program in the tray; closes
            // from code or from Windows shutdown go ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }
        void FormConfig_Disposed(object sender, EventArgs e)
        {
            // Con Mono el icono no se libera con el formulario; su finalizador falla al salir.
            notifyIcon1.Dispose();
            // Stopping here means the hosts stop whenever the form is disposed, not only through
            // the Stop button.
            if (frontOffice != null) frontOffice.Stop();
            if (nancyHost != null)
            {
                nancyHost.Stop();
            }
        }
        public void LogError(string log)
        {
            Log(log);

            var parametros = new Dictionary<string, object>();
            parametros["log"] = log;
            // The same text is also sent to the VB6 side as a "Log" instruction, without waiting
            // for it to finish.
            LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6Async("Log", parametros, null);
        }
        public void Log(string log)
        {
            // IniciaServicio runs on a pool thread and logs through here, so the call re-enters
            // itself on the UI thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<string>(Log), new object[] { log });
            }
            else
            {
                string valor = textBox1.Text;

                // New entries go on top, so trimming keeps the start: a 12000-character box is cut
                // to its first 9999 characters before the new line is prepended.
                if (valor.Length > 10000) valor = valor.Substring(0, 9999);
                textBox1.Text = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " - " +  log + System.Environment.NewLine + valor ;
                if (MostrarBocadilloLog && log.Length > 0)
                {
                    notifyIcon1.ShowBalloonTip(2, this.Text, log, ToolTipIcon.Info);
                }

                // Lets the box repaint while the caller keeps the UI thread busy.
                Application.DoEvents();
            }

        }
        void establecerBotonesActivos(Boolean bloquear = false)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<bool>(establecerBotonesActivos), new object[] { bloquear });
            }
            else
            {
                // An explicit true wins; otherwise the shared Bloqueado flag decides. For example,
                // iniciado true with Bloqueado false leaves Start disabled and Stop enabled.
                if (!bloquear) bloquear = Bloqueado;
                buttonStart.Enabled = !iniciado && !bloquear;
                buttonStop.Enabled = iniciado && !bloquear;
                Application.DoEvents();
            }
        }


        private void buttonStart_Click(object sender, EventArgs e)
        {
            // The error count in Program restarts from zero on each manual start.
            Program.numErrores = 0;
            IniciaServicioAsync();
            // This runs right after the start is queued, so it may see the state before or after
            // IniciaServicio locks the buttons; the callback in IniciaServicioAsync refreshes them
            // again when the start ends.
            establecerBotonesActivos();

        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            PararServicio();
        }

        private void cerrarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            notifyIcon1.Icon = null;
            Program.Cerrar();
        }



        private void FormConfig_Activated(object sender, EventArgs e)
        {
            establecerBotonesActivos();
        }

        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            if (!this.Visible) this.Show();
        }

        private void notifyIcon1_BalloonTipClicked(object sender, EventArgs e)
        {
            if (!this.Visible) this.Show();
        }

        private void mostrarConfiguraciónToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Show();
        }

        private void buttonBorrar_Click(object sender, EventArgs e)
        {
            textBox1.Text = "";
        }

        private void buttonCerrarPrograma_Click(object sender, EventArgs e)
        {
            Program.Cerrar();
        }

        private void IniciaServicio()
        {
            // Both buttons are disabled at once, and Bloqueado then keeps them disabled through
            // any refresh while the hosts start.
            establecerBotonesActivos(true);
            Bloqueado = true;
            
            if (nancyHost != null) nancyHost.Start();
            if (frontOffice != null) frontOffice.Start();
            // iniciado is set only when both Start calls return; an exception skips it and leaves
            // Bloqueado true until the callback in IniciaServicioAsync clears it.
            iniciado = true;
            Log("Servicio iniciado...");
            Bloqueado = false;
        }

        public void IniciaServicioAsync()
        {
            Action action = IniciaServicio;
            // BeginInvoke runs IniciaServicio on a thread-pool thread, and the callback's
            // EndInvoke rethrows any exception it raised.
            action.BeginInvoke(x =>
            {
                // Un fallo al iniciar queda en el log y deja el botón de iniciar disponible
                try { action.EndInvoke(x); }
                catch (Exception ex) { Bloqueado = false; Log(ex.ToString()); }
                // Runs whether or not the start failed, and sets the buttons from iniciado and
                // Bloqueado.
                establecerBotonesActivos();
            }, null);
        }

        public void PararServicio()
        {
            // Unlike the start, this blocks the calling thread until the hosts and Cashguard have
            // stopped.
            Bloqueado = true;
            if (nancyHost != null) nancyHost.Stop();
            if (frontOffice != null) frontOffice.Stop();
            CashguardSingleton.Instance.stopCashguard();
            iniciado = false;
            Bloqueado = false;
            Log("Servicio parado...");
            establecerBotonesActivos();
        }

        /// <summary>
        /// The designer gives the tray icon no image and no menu; until this runs, the form's icon,
        /// text and context menu are not attached to it.
        /// </summary>
        public void MostrarIcono()
        {
            notifyIcon1.ContextMenuStrip = contextMenuStrip1;
            notifyIcon1.Icon = this.Icon;
            notifyIcon1.Text = this.Text;
        }

        private void FormConfig_Load(object sender, EventArgs e)
        {
            
            // Clicking the tray icon or a balloon reopens the window that FormClosing hid.
            this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseClick);
            this.notifyIcon1.BalloonTipClicked += new System.EventHandler(this.notifyIcon1_BalloonTipClicked);
            
        }

        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
    }
}
