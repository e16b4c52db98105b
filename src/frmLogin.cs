/*
 * Login dialog: it prefills the user name, trims both fields, rejects empty input, calls
 * ManejoAPI.IniciarSesion, then stores the user and tokens and closes. On failure it shows the
 * error image and stays open. Callers read _Usuario and _rtalogin after closing, and _rtalogin
 * stays null unless a login succeeded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace InterfaceWAdvanced
{
    public partial class frmLogin : Form
    {
        public string _Usuario;
        public Clases.Rtalogin _rtalogin = null;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Program));
        public frmLogin(string usuario)
        {
            InitializeComponent();

            this._Usuario = usuario;

            if (!string.IsNullOrEmpty(usuario))
            {
                txtUsuario.Text = usuario;
            }

            txtUsuario.BorderStyle = BorderStyle.None;
            txtUsuario.ForeColor = Color.Black;
        }

        private void btIniciarSecion_Click(object sender, EventArgs e)
        {

            string usuario = txtUsuario.Text.Trim();
            // The password is trimmed too, so surrounding spaces never reach the API.
            string clave = txtClave.Text.Trim();
            string error;
            if (usuario == "" || clave == "")
            {
                log.Error($"No se proporcionaron datos de acceso");
                MessageBox.Show("Debe ingresar usuario y clave para iniciar Zaltano Advanced", "Interface Advance", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The out error text is not used here: only a null result decides failure.
            Clases.Rtalogin rtaLogin = ManejoAPI.IniciarSesion(usuario, clave, out error);

            if (rtaLogin == null)
            {
                log.Error($"Usuario y/o Clave Incorrecta");
                pbUsuarioIncorrecto.Visible = true;
                return;
            }
            else
            {
                // This replaces the constructor's user name with the trimmed name that was typed.
                this._Usuario = usuario;
                this._rtalogin = rtaLogin;
                pbUsuarioIncorrecto.Visible = false;
                this.Close();

            }
        }
    }
}
