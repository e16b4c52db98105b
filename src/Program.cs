/*
 * Uploads one file, named by the only command-line argument, to a remote API and then opens a web
 * session in the user's shell. Main reads the saved user and encrypted password from the
 * executable's appSettings through SettingServices and decrypts the password with
 * SecurityServices.UnSet at 256 bits. If either value is missing, a modal frmLogin supplies the
 * login result through the FormClosed handler into the static fields; otherwise
 * ManejoAPI.IniciarSesion logs in. After a successful upload it logs in again for project "2",
 * builds a login URL and opens it. Registro keeps string settings under the current user's
 * registry hive.
 */
using System.IO;
using static InterfaceWAdvanced.Clases;

namespace InterfaceWAdvanced
{
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows.Forms;
    using Microsoft.Win32;

    /// <summary>
    /// Clases para manejar el Registry y la encriptacion de datos
    /// </summary>

    /// <summary>
    /// Clase auxiliar para graba en el registry las credenciales de acceso.
    /// </summary>
    internal class Registro
    {
        /// <summary>
        /// CreateSubKey opens the key if it exists and creates the whole path otherwise, so each
        /// appName and section pair gets its own nested key; the key is disposed right after the
        /// write.
        /// </summary>
        public static void SaveSetting(string appName, string section, string key, string setting)
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Contoso Sistemas\" + appName + @"\" + section);
            if (rk != null)
                using (rk) rk.SetValue(key, setting);
        }

        /// <summary>
        /// Opens the key read-only. If the path does not exist, or the value name is absent,
        /// sDefault comes back. A non-string value such as a DWORD makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public static string GetSetting(string appName, string section, string key, string sDefault)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Contoso Sistemas\" + appName + @"\" + section);
            string result = sDefault;
            if (rk != null)
                using (rk) result = (string)rk.GetValue(key, sDefault);
            return result;
        }
    }

    /// <summary>
    /// Clase auxiliar para encriptar los datos.
    /// </summary>
    internal static class SecurityServices
    {
        /// <summary>
        /// The same salt bytes must be used by Set and UnSet, or the derived key and IV differ and
        /// decryption fails.
        /// </summary>
        private static readonly byte[] Sal = Encoding.ASCII.GetBytes("SAL_PLACEHOLDER");

        /// <summary>
        /// CryptoStream writes the ciphertext into the MemoryStream. Close flushes the final padded
        /// block, so ms.ToArray must come after it. With Rijndael's default 128-bit block, 6 bytes
        /// of input become 16 bytes of output.
        /// </summary>
        private static byte[] Segurizar(byte[] clearData, byte[] Key, byte[] IV)
        {
            //Encripto los datos.
            MemoryStream ms = new MemoryStream();
            Rijndael RijndaelCifra = Rijndael.Create();
            RijndaelCifra.Key = Key;
            RijndaelCifra.IV = IV;
            CryptoStream cs = new CryptoStream(ms, RijndaelCifra.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            cs.Close();
            return ms.ToArray(); //encripted data
        }

        /// <summary>
        /// The text is encrypted as UTF-16, so "abc" gives 6 bytes, 16 bytes of ciphertext and a
        /// 24-character Base64 string. Only 128, 192 and 256 bits produce ciphertext.
        /// </summary>
        public static string Set(string Data, string Password, int Bits)
        {
            //Convierto de string a un arreglo de bytes utilizando unicode (2-bytes por char)
            byte[] clearData = System.Text.Encoding.Unicode.GetBytes(Data);

            // PasswordDeriveBytes returns successive bytes on each GetBytes call. The key is
            // requested first and the IV second, and UnSet must repeat that same order and those
            // same sizes to rebuild the same pair.
            PasswordDeriveBytes PDB = new PasswordDeriveBytes(Password, Sal);

            switch (Bits)
            {
                case 128:
                    // The key takes 16, 24 or 32 bytes according to Bits, and the IV always takes
                    // 16, which matches the 128-bit block.
                    return Convert.ToBase64String(Segurizar(clearData, PDB.GetBytes(16), PDB.GetBytes(16)));
                case 192:
                    return Convert.ToBase64String(Segurizar(clearData, PDB.GetBytes(24), PDB.GetBytes(16)));
                case 256:
                    return Convert.ToBase64String(Segurizar(clearData, PDB.GetBytes(32), PDB.GetBytes(16)));

                default:
                    // For any other size the number itself is returned as text instead of
                    // ciphertext, for example "512" for 512.
                    return Bits.ToString();
            }
        }

        /// <summary>
        /// Mirrors Segurizar with a decryptor. With a wrong key or damaged data, the padding check
        /// during Close throws a CryptographicException.
        /// </summary>
        private static byte[] DesSegurizar(byte[] cipherData, byte[] Key, byte[] IV)
        {
            //Desencripto los datos.
            MemoryStream ms = new MemoryStream();
            Rijndael RijndaelCifra = Rijndael.Create();
            RijndaelCifra.Key = Key;
            RijndaelCifra.IV = IV;
            CryptoStream cs = new CryptoStream(ms, RijndaelCifra.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();
            return ms.ToArray();
        }

        /// <summary>
        /// Reverses Set. The Bits value and password must match the ones used to encrypt. Invalid
        /// Base64 throws a FormatException from Convert.FromBase64String, which is rethrown.
        /// </summary>
        public static string UnSet(string Data, string Password, int Bits)
        {
            try
            {
                // Intercambio el string por un array de bytes.
                byte[] cipherData = Convert.FromBase64String(Data);

                PasswordDeriveBytes PDB = new PasswordDeriveBytes(Password, Sal);

                switch (Bits)
                {
                    case 128:
                        // The bytes are decoded as UTF-16 to match Encoding.Unicode in Set.
                        byte[] clearData128 = DesSegurizar(cipherData, PDB.GetBytes(16), PDB.GetBytes(16));
                        return Encoding.Unicode.GetString(clearData128);
                    case 192:
                        byte[] clearData192 = DesSegurizar(cipherData, PDB.GetBytes(24), PDB.GetBytes(16));
                        return Encoding.Unicode.GetString(clearData192);
                    case 256:
                        byte[] clearData256 = DesSegurizar(cipherData, PDB.GetBytes(32), PDB.GetBytes(16));
                        return Encoding.Unicode.GetString(clearData256);

                    default:
                        // As in Set, an unsupported size returns the number as text, without
                        // decrypting.
                        return Bits.ToString();
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
    }

    /// <summary>
    /// Clase para interpretar el archivo de configuracion.
    /// </summary>
    internal class SettingServices
    {
        public string readSetting(string key)
        {
            try
            {
                // A missing key gives "" rather than null, so callers can call Trim() and compare
                // against string.Empty. The .config is opened on each read, so a value saved in this
                // run is seen here too (under Mono, RefreshSection doesn't reload AppSettings).
                return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings[key]?.Value ?? "";
            }
            catch (ConfigurationErrorsException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds the key when it is absent and overwrites it when present, so repeated calls leave a
        /// single entry. Only ConfigurationErrorsException is caught and rethrown.
        /// </summary>
        public void AddUpdateAppSettings(string key, string value)
        {
            try
            {
                Configuration configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
                // Modified mode writes only the changed settings to the .config file.
                configFile.Save(ConfigurationSaveMode.Modified);
                // RefreshSection makes later reads through ConfigurationManager.AppSettings reload
                // the section from disk instead of the cached copy.
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException ex)
            {
                throw ex;
            }
        }
    }

    /// <summary>
    /// Punto de entrada del cliente liviano
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Set either by FrmLogin_FormClosed or by IniciarSesion. A null value at the upload step
        /// means there is no login.
        /// </summary>
        private static Clases.Rtalogin _rtalogin;
        /// <summary>
        /// Filled only from the login form. When credentials were saved, Main falls back to the
        /// saved user name.
        /// </summary>
        private static string _Usuario;
        static readonly log4net.ILog log = log4net.LogManager.GetLogger
            (typeof(Program));


        /// <summary>
        /// Funcion main del cliente
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Loads the log4net settings from the application configuration before the first log
            // call.
            log4net.Config.XmlConfigurator.Configure();
            string url_cliwebS4 = Configuracion.HostS4;

            log4net.LogManager.GetRepository(Assembly.GetEntryAssembly());

            log.Info("==============Inicio de Aplicacion -Void Main(==============");
            log.Info(string.Format("Cantidad de Parametros :{0}", args.Length));

            // Exactly one argument, the file path, is accepted. Zero or several arguments show the
            // parameter error and upload nothing.
            if (args.Length == 1)
            {
                string rutaArchivo = args[0];

                log.Info("filename:" + rutaArchivo);
                SettingServices ss = new SettingServices();

                // Trim is safe because readSetting returns "" for a missing key.
                string usuario = ss.readSetting("usuarioadv").Trim();
                string clave = ss.readSetting("claveadv").Trim();

                try
                {
                    if (clave != string.Empty)
                    {
                        // Only a non-empty stored value is decrypted. It must have been produced
                        // by Set with this same password and 256 bits.
                        clave = SecurityServices.UnSet(clave, "CLAVE_CIFRADO_PLACEHOLDER", 256);
                    }
                }
                catch (System.Exception)
                {
                    // A value that fails to decrypt is treated like a missing one, so the login
                    // form is shown instead of stopping the program.
                    clave = "";
                    log.Error("No fue posible recuperar la clave");
                }

                if (clave == string.Empty || usuario == string.Empty)
                {

                    log.Info("Abriendo el formulario de ingreso de usuario y clave");

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    // The saved user name, possibly empty, is passed to the form.
                    frmLogin _frmLogin = new frmLogin(usuario);
                    // The handler is attached before ShowDialog, so the static fields are filled
                    // before ShowDialog returns and the check below sees them.
                    _frmLogin.FormClosed
                        += new FormClosedEventHandler(FrmLogin_FormClosed);
                    _frmLogin.ShowDialog();

                    // A null result means the form closed without setting a login, and the program
                    // ends without uploading.
                    if (_rtalogin == null)
                    {
                        Application.Exit();
                        return;
                    }

                }
                else
                {

                    // The returned message is not used. A failed login leaves _rtalogin null, and
                    // the else branch below then reports it.
                    _rtalogin = ManejoAPI.IniciarSesion(usuario, clave, out string mensaje);


                }

                #region CargarArchivo
                if (_rtalogin != null)
                {
                    // When the form was shown, _Usuario keeps the name returned by the form, even
                    // if another user was saved; with saved credentials it takes the saved usuario.
                    if (string.IsNullOrEmpty(_Usuario)) { _Usuario = usuario; }

                    log.Info("Enviar Archivo : PostCargarArchivo-");
                    // The access token and the user are joined with a colon, for example
                    // "tok123:juan".
                    string tokenesAConcatenar = _rtalogin.AccessToken + ":" + _Usuario;
                    ResultadoProcesamientoArchivoDespacho rtaPostArchivo
                        = ManejoAPI.PostCargarArchivo(
                            rutaArchivo, tokenesAConcatenar);
                    log.Info(string.Format("Resultado PostCargarArchivo.Exito : {0}", rtaPostArchivo.Exito));

                    if (rtaPostArchivo.Exito)
                    {
                        log.Info("ResultadoPostCargarArchivo : " + rtaPostArchivo.ToString());
                        log.Info(string.Format("  -ArchivoID:{0}", rtaPostArchivo.ArchivoID));
                        log.Info("  -NombreArchivo:" + rtaPostArchivo.NombreArchivo);

                        // The credentials are read again from the .config, which is opened on each
                        // read, so values written during this run are used for the second login.
                        usuario = ss.readSetting("usuarioadv").Trim();
                        clave = ss.readSetting("claveadv").Trim();
                        try
                        {
                            if (clave != string.Empty)
                            {
                                clave = SecurityServices.UnSet(clave, "CLAVE_CIFRADO_PLACEHOLDER", 256);
                            }
                            log.Info("Clave: ***");

                        }
                        catch (System.Exception)
                        {
                            clave = "";
                            log.Error("No fue posible recuperar la clave");
                        }

                        log.Info("usuario):" + usuario);
                        log.Info("clave: ***");

                        // Logs in again with project "2". If the password could not be recovered,
                        // an empty password is still sent.
                        Clases.Rtalogin rtaLoginMongo = ManejoAPI.ObtenerRtaLoginApiMongo(
                            new DatosAccesoWeb() { UserName = usuario, Password = clave, Proyecto = "2" }, string.Empty);
                        if (rtaLoginMongo != null)
                        {
                            log.Info("HostS4:" + url_cliwebS4);
                            // _Usuario is passed here, not the re-read usuario, so a name typed in
                            // the form takes precedence.
                            string urlLoginS4 = ManejoAPI.ObtenerUrlLoginS4Web(rtaLoginMongo.AccessToken,
                                rtaLoginMongo.RefreshToken, _Usuario, url_cliwebS4);

                            log.Info("urlLoginS4: " + urlLoginS4);

                            if (!string.IsNullOrEmpty(urlLoginS4))
                            {
                                log.Info("Process.Start");
                                // UseShellExecute lets the shell open the URL with its registered
                                // handler, such as the default browser.
                                Process.Start(new ProcessStartInfo
                                {
                                    FileName = urlLoginS4,
                                    UseShellExecute = true
                                });
                            }
                        }
                        else
                        {
                            log.Error("rtaLoginMongo Es NULO");
                        }
                    }

                    else
                    {
                        StringBuilder mensajeError = new StringBuilder();
                        // Each error's code and description are both logged and gathered into one
                        // dialog text.
                        foreach (var RtaErr in rtaPostArchivo.Errores)
                        {
                            log.Error("Codigo : " + RtaErr.Codigo.ToString());
                            log.Error("Descripcion : " + RtaErr.Descripcion.ToString());
                            mensajeError.Append("Codigo : " + RtaErr.Codigo.ToString() + Environment.NewLine);
                            mensajeError.Append("Descripcion : " + RtaErr.Descripcion.ToString() + Environment.NewLine);
                        }
                        MessageBox.Show(string.Format(
                           "Resultado del envio del archivo: {0}{1}",
                           Environment.NewLine, mensajeError), "Mensaje/s de Error/es",
                           MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Application.Exit();
                    }
                }
                else
                {
                    MessageBox.Show("Login Incorrecto o No Habilitado Archivo No Enviado");
                    Application.Exit();
                }
                #endregion CargarArchivo
            }
            else
            {
                MessageBox.Show(
                     "Parámetros incorrectos." +
                     "\n\nDebe proporcionar:" +
                     "\nLa ruta completa del archivo a subir.\n"
                     , "Error de Parámetros", MessageBoxButtons.OK,
                     MessageBoxIcon.Error);
                log.Error("Parametros Incompletos");

            }

            log.Info("==============Fin del Programa==============");
        }

        /// <summary>
        /// Copies the form's login result and user name into the static fields. The type check
        /// ignores any sender that is not frmLogin.
        /// </summary>
        private static void FrmLogin_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (sender is frmLogin login)
            {
                _rtalogin = login._rtalogin;
                _Usuario = login._Usuario;
            }
        }

    }
}
