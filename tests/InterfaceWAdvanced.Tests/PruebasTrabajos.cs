/*
 * Runs end-to-end checks of InterfaceWAdvanced against a local Servidor.exe process, which the
 * StandIn fixture starts once for the class and keeps until the class ends. Some tests call
 * ManejoAPI and frmLogin inside the test process. Others use NuevaCopia to copy the built exe into
 * a fresh temp folder whose config points at the same hosts, run it under mono with Correr, and
 * read only the log text that run appended. Form input in those runs is typed through xdotool, so
 * an X display is needed. Parallel runs are off for the assembly because all tests share one
 * server, its in-memory tokens and the keyboard that xdotool types into.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static InterfaceWAdvanced.Clases;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InterfaceWAdvanced.Tests
{
    /// <summary>
    /// Arranca el stand-in de stubs/ en el puerto de los Host* del App.config de las pruebas.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        /// <summary>
        /// Holds every stdout line of the server in order: the listening banner, one
        /// method-and-path line per request, upload notices, and a null when the stream closes. A
        /// test compares Count before and after a run to detect any traffic.
        /// </summary>
        public readonly List<string> Pedidos = new List<string>();
        readonly Process servidor;

        /// <summary>
        /// Passes only the HostS4 port, so the server reads cuentas.txt next to its exe in the test
        /// folder and listens on that single port. Hosts configured on another port find no
        /// listener.
        /// </summary>
        public StandIn()
        {
            var escuchando = new ManualResetEventSlim();
            servidor = new Process { StartInfo = new ProcessStartInfo("mono", $"Servidor.exe {new Uri(Configuracion.HostS4).Port}")
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = PruebasTrabajos.Base } };
            // The handler runs on a thread-pool thread, which is why the list is locked. The event
            // is set as soon as the listening banner arrives.
            servidor.OutputDataReceived += (s, e) => { lock (Pedidos) Pedidos.Add(e.Data); if (e.Data?.StartsWith("Escuchando") == true) escuchando.Set(); };
            servidor.Start();
            // Asynchronous reading has to begin after Start and before the wait below, or the
            // banner is never delivered and the 30-second wait fails the fixture.
            servidor.BeginOutputReadLine();
            Assert.True(escuchando.Wait(30000), "el stand-in no arranco");
        }

        /// <summary>
        /// Kills the server, and with it every token and uploaded file, which it keeps only in
        /// memory.
        /// </summary>
        public void Dispose() { servidor.Kill(); }
    }

    public class PruebasTrabajos : IClassFixture<StandIn>
    {
        /// <summary>
        /// Test output folder. It must contain Servidor.exe, cuentas.txt, InterfaceWAdvanced.exe
        /// and its dlls, because both the fixture and NuevaCopia start from here.
        /// </summary>
        public static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;
        readonly StandIn standIn;
        public PruebasTrabajos(StandIn standIn) { this.standIn = standIn; }

        static DatosAccesoWeb Datos(string usuario, string clave) => new DatosAccesoWeb { UserName = usuario, Password = clave, Proyecto = "2" };

        // Credencial de carga como la arma Program: accessToken + ":" + usuario.
        static string TokenDeCarga() => ManejoAPI.ObtenerRtaLoginApiADV(Datos("mgomez", "otraClave"), "").AccessToken + ":mgomez";

        /// <summary>
        /// Writes the text into a new empty file from GetTempFileName and returns its path. An
        /// empty text gives an empty file, which the upload test expects to be rejected.
        /// </summary>
        static string ArchivoTemporal(string texto)
        {
            string ruta = Path.GetTempFileName();
            File.WriteAllText(ruta, texto);
            return ruta;
        }

        /// <summary>
        /// Copia el exe compilado a una carpeta nueva, con su .config apuntado al stand-in y sin
        /// credenciales guardadas, o con las dadas.
        /// </summary>
        static string NuevaCopia(string usuarioGuardado = "", string claveGuardada = "")
        {
            // Each call gets its own folder, so each copy has its own config and its own
            // InterfaceWAdvanced.log. Settings saved by one run reach only later runs of the same
            // copy, which dosCorridas depends on.
            string dir = Path.Combine(Path.GetTempPath(), "iwa-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The InterfaceWAdvanced.exe* pattern also picks up InterfaceWAdvanced.exe.config, the
            // file OpenExeConfiguration edits next.
            foreach (var f in Directory.GetFiles(Base, "*.dll").Concat(Directory.GetFiles(Base, "InterfaceWAdvanced.exe*")))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            string exe = Path.Combine(dir, "InterfaceWAdvanced.exe");
            var cfg = ConfigurationManager.OpenExeConfiguration(exe);
            // The Settings indexer gives null for a missing key, so the copied config must already
            // hold all four Host keys and both credential keys, or this throws
            // NullReferenceException.
            foreach (var clave in new[] { "HostAuth", "HostApi", "HostMongo", "HostS4" })
                cfg.AppSettings.Settings[clave].Value = ConfigurationManager.AppSettings[clave];
            // Empty strings mean no saved credentials. One test instead passes a value that is not
            // an encrypted password and expects the log to say it could not be recovered.
            cfg.AppSettings.Settings["usuarioadv"].Value = usuarioGuardado;
            cfg.AppSettings.Settings["claveadv"].Value = claveGuardada;
            cfg.Save();
            return exe;
        }

        /// <summary>
        /// Corre el exe como lo inicia su usuario y devuelve lo que esta corrida agrego a su log.
        /// </summary>
        static string Correr(string exe, string argumento, Action mientrasCorre)
        {
            string rutaLog = Path.Combine(Path.GetDirectoryName(exe), "InterfaceWAdvanced.log");
            // The log grows across runs of the same copy, so its length before the run marks where
            // this run's text starts. For example, 1200 characters before and 1800 after returns
            // the last 600.
            int antes = File.Exists(rutaLog) ? File.ReadAllText(rutaLog).Length : 0;
            var programa = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {argumento}") { UseShellExecute = false });
            // Runs on the test thread right after start, while the program may still be loading,
            // so the action must wait for its window itself, as the xdotool loops do.
            mientrasCorre?.Invoke();
            bool termino = programa.WaitForExit(60000);
            // Kills the program after 60 seconds. The log is still read before the assertion so
            // the failure message shows what the run wrote.
            if (!termino) programa.Kill();
            string log = File.ReadAllText(rutaLog).Substring(antes);
            Assert.True(termino, "el programa no termino:\n" + log);
            return log;
        }

        static string Xdotool(string argumentos)
        {
            // Returns xdotool's stdout. For search this is one window id per line, or an empty
            // string when nothing matches, and the callers test for that.
            var p = Process.Start(new ProcessStartInfo("xdotool", argumentos) { UseShellExecute = false, RedirectStandardOutput = true });
            string salida = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return salida;
        }

        // Espera el formulario de ingreso y lo completa, reemplazando el usuario que ya muestre.
        static void IngresarEnFormulario(string usuario, string clave)
        {
            // Counts the visible windows, then polls up to 100 times at 300 ms each (30 s) until
            // at least 4 more appear. For example, 10 lines before means waiting for 14. If they
            // never appear, typing goes ahead anyway.
            int antes = Xdotool("search --onlyvisible --name \"\"").Split('\n').Length;
            for (int i = 0; i < 100 && Xdotool("search --onlyvisible --name \"\"").Split('\n').Length < antes + 4; i++) Thread.Sleep(300);
            // Assumes the form opens with focus in the user field. Ctrl+A selects any user already
            // shown so the typing replaces it, Tab moves to the password, and the final Tab and
            // space press the next control.
            Xdotool("key ctrl+a");
            Xdotool("type --delay 20 " + usuario);
            Xdotool("key Tab");
            Xdotool("type --delay 20 " + clave);
            Xdotool("key Tab space");
        }

        // Trabajo 1
        [Fact]
        public void SinArgumento_MuestraErrorDeParametrosYNoEnviaNada()
        {
            // If the count is unchanged after the run, the program sent no request when started
            // without an argument.
            int pedidos = standIn.Pedidos.Count;
            string log = Correr(NuevaCopia(), "", () =>
            {
                // Polls up to 30 s for the error dialog's title. Return then dismisses it so the
                // program can exit within Correr's timeout.
                for (int i = 0; i < 100 && Xdotool("search --name \"Error de Parámetros\"") == ""; i++) Thread.Sleep(300);
                Xdotool("key Return");
            });
            Assert.Contains("ERROR Parametros Incompletos", log);
            Assert.Equal(pedidos, standIn.Pedidos.Count);
        }

        // Trabajo 2
        [Fact]
        public void Formulario_ClaveIncorrectaMuestraAvisoYLaCorrectaGuardaYCierra()
        {
            var form = new frmLogin("");
            form.Show();
            var pulsar = (Button)form.Controls["btIniciarSecion"];
            form.Controls["txtUsuario"].Text = "jperez";
            form.Controls["txtClave"].Text = "mala";
            // A wrong password must leave the form open with the warning image visible and no
            // login answer stored.
            pulsar.PerformClick();
            Assert.True(form.Controls["pbUsuarioIncorrecto"].Visible);
            Assert.True(form.Visible);
            Assert.Null(form._rtalogin);

            form.Controls["txtClave"].Text = "clave123";
            // The right password must store the answer and hide the form.
            pulsar.PerformClick();
            Assert.NotNull(form._rtalogin);
            Assert.False(form.Visible);
            // Reopens the running test process's config from disk, so it sees what the form saved.
            // The saved password must be neither empty nor the typed text.
            var guardados = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
            Assert.Equal("jperez", guardados["usuarioadv"].Value);
            Assert.NotEqual("", guardados["claveadv"].Value);
            Assert.NotEqual("clave123", guardados["claveadv"].Value);
        }

        [Fact]
        public void Formulario_ConOtroUsuarioGuardadoSubeComoElUsuarioIngresado()
        {
            // Saved credentials of another account that cannot be decrypted must be reported, then
            // replaced by what is typed into the form, and the upload must still succeed.
            string log = Correr(NuevaCopia("mgomez", "no-descifrable"), ArchivoTemporal("despacho"), () => IngresarEnFormulario("jperez", "clave123"));
            Assert.Contains("No fue posible recuperar la clave", log);
            Assert.Contains("Resultado PostCargarArchivo.Exito : True", log);
        }

        // Trabajos 3 y 5: una primera corrida inicia sesion en el formulario, una segunda usa lo guardado.
        static readonly Lazy<string[]> dosCorridas = new Lazy<string[]>(() =>
        {
            // Lazy makes both runs happen once, on first use by either test below, and both tests
            // read the same two logs. The second run gets no form input, so it only finishes if
            // the first run saved credentials that this copy can reuse.
            string exe = NuevaCopia();
            string primera = Correr(exe, ArchivoTemporal("primer despacho"), () => IngresarEnFormulario("jperez", "clave123"));
            return new[] { primera, Correr(exe, ArchivoTemporal("segundo despacho"), null) };
        });

        [Fact]
        public void ClaveGuardada_SeDescifraYSubeSinFormulario()
        {
            // Index 0 is the run that logged in through the form; index 1 is the run that used the
            // saved credentials.
            Assert.Contains("Login Exitoso", dosCorridas.Value[0]);
            string log = dosCorridas.Value[1];
            Assert.DoesNotContain("Abriendo el formulario", log);
            Assert.DoesNotContain("No fue posible recuperar la clave", log);
            Assert.Contains("Resultado PostCargarArchivo.Exito : True", log);
            // The server numbers uploads from 1 with one counter shared by all users. The pattern
            // checks only the first digit, so 10 or 27 also match.
            Assert.Matches(@"-ArchivoID:[1-9]", log);
        }

        [Fact]
        public void TrasLaCarga_ElPortalAceptaLaUrlDeLoginS4()
        {
            Assert.All(dosCorridas.Value, log => Assert.Contains("urlLoginS4: ", log));
            // Takes the text after the first "urlLoginS4: " on the only log line containing it.
            // Single throws if that first run logged the URL more than once.
            string url = dosCorridas.Value[0].Split('\n').Select(l => l.Trim()).Single(l => l.Contains("urlLoginS4: ")).Split(new[] { "urlLoginS4: " }, 2, StringSplitOptions.None)[1];
            Assert.StartsWith(Configuracion.HostS4 + "/login?", url);
            using (var cliente = new WebClient())
                Assert.Contains("jperez", cliente.DownloadString(url));
        }

        // Trabajo 4
        [Fact]
        public void Carga_AceptadaPorPostCargarArchivoYPostLogin()
        {
            // The upload credential is the access token and the user name joined by a colon. The
            // server splits it at the first colon and checks that the token was issued to that
            // user.
            string token = TokenDeCarga();
            string archivo = ArchivoTemporal("linea 1\nlinea 2");
            var rta = ManejoAPI.PostCargarArchivo(archivo, token);
            Assert.True(rta.Exito);
            Assert.True(rta.ArchivoID > 0);
            Assert.False(string.IsNullOrEmpty(rta.NombreArchivo));
            Assert.True(ManejoAPI.PostLogin(archivo, token, null).Exito);
        }

        [Fact]
        public void Carga_RechazadaPorArchivoFaltanteOTokenDesconocido()
        {
            string token = TokenDeCarga();
            // A missing file must come back as a failed result carrying errors, not as an
            // exception.
            var faltante = ManejoAPI.PostCargarArchivo(Path.Combine(Base, "no-existe.txt"), token);
            Assert.False(faltante.Exito);
            Assert.NotEmpty(faltante.Errores);
            Assert.False(ManejoAPI.PostCargarArchivo(ArchivoTemporal(""), token).Exito);

            // The server never issued this token, so it answers 401, which ManejoAPI must report
            // as a single error with Codigo 1.
            var desconocido = ManejoAPI.PostCargarArchivo(ArchivoTemporal("x"), "desconocido:mgomez");
            Assert.False(desconocido.Exito);
            Assert.Equal(1, desconocido.Errores.Single().Codigo);
        }

        // Trabajo 6
        [Fact]
        public void Renovacion_RefreshAceptadoORechazadoVuelveAIniciarSesion()
        {
            var primera = ManejoAPI.ObtenerRtaLoginApiADV(Datos("jperez", "clave123"), "");
            // Con la clave equivocada solo el refresh token puede dar tokens nuevos.
            var renovada = ManejoAPI.ObtenerRtaLoginApiADV(Datos("jperez", "mala"), primera.RefreshToken);
            // Each refresh makes new GUID tokens, so the two access tokens must differ.
            Assert.NotEqual(primera.AccessToken, renovada.AccessToken);
            // Servidor never removes a refresh token, so the one just used is still valid for the
            // mongo login.
            Assert.NotNull(ManejoAPI.ObtenerRtaLoginApiMongo(Datos("jperez", "mala"), primera.RefreshToken).AccessToken);
            // With a wrong password and an unknown refresh token nothing can succeed. The server's
            // 401 must surface as WebException.
            Assert.Throws<WebException>(() => ManejoAPI.ObtenerRtaLoginApiADV(Datos("jperez", "mala"), "refresh-desconocido"));

            // With the right password, an unknown refresh token must not block either login.
            Assert.NotNull(ManejoAPI.ObtenerRtaLoginApiADV(Datos("jperez", "clave123"), "refresh-desconocido").AccessToken);
            Assert.NotNull(ManejoAPI.ObtenerRtaLoginApiMongo(Datos("jperez", "clave123"), "refresh-desconocido").AccessToken);
            string acceso = ManejoAPI.XX_NO__ObtenerTokenApiADV(Datos("jperez", "clave123"));
            // The token from XX_NO__ObtenerTokenApiADV, joined with the user name, must be
            // accepted for upload.
            Assert.True(ManejoAPI.PostCargarArchivo(ArchivoTemporal("x"), acceso + ":jperez").Exito);
        }

        // Trabajo 7
        [Fact]
        public void EstadoArchivos_ListaLoEnviadoYSin401DevuelveNulo()
        {
            string token = TokenDeCarga();
            var enviado = ManejoAPI.PostCargarArchivo(ArchivoTemporal("estado"), token);
            // After a successful call eRr is 0, and the list must contain the file just sent, with
            // the ID and name the upload returned and a creation date.
            var lista = ManejoAPI.ObtenerEstadoArchivos(token, null, out int eRr);
            Assert.Equal(0, eRr);
            Assert.Contains(lista, e => e.ID == enviado.ArchivoID && e.Nombre == enviado.NombreArchivo && e.FechaCreado != null);

            // An unknown token gets a 401, which must come back as a null list with eRr set to 1.
            Assert.Null(ManejoAPI.ObtenerEstadoArchivos("desconocido:mgomez", null, out eRr));
            Assert.Equal(1, eRr);
        }

        [Fact]
        public void EstadoArchivos_SeConviertenAHtml()
        {
            // One entry has a creation date and no error; the other has a 60-character error and a
            // DespachoID. Together they reach both the success and the error output of each
            // converter.
            var lista = new List<EstadoArchivo>
            {
                new EstadoArchivo { ID = 7, Nombre = "uno.txt", FechaCreado = new DateTime(2026, 1, 2, 3, 4, 5) },
                new EstadoArchivo { ID = 8, Nombre = "dos.txt", Error = new string('e', 60), DespachoID = 3 },
            };
            Assert.Contains("<td>7</td><td>uno.txt</td>", ManejoAPI.ConvertirListaAHtml(lista));
            Assert.Contains("<td>2026-01-02 03:04:05</td>", ManejoAPI.ConvertirListaAHtml(lista));
            string html2 = ManejoAPI.ConvertirListaAHtml2(lista);
            // ConvertirListaAHtml2 marks the entry without an error as OK and shows the other
            // entry's full error text.
            Assert.Contains("<td class='status-icon success'>OK</td>", html2);
            Assert.Contains("<td class='status-icon error'>" + new string('e', 60) + "</td>", html2);

            string html3 = ManejoAPI.ConvertirListaAHtml3(lista, "ultimo.txt", "http://portal/login?x");
            Assert.Contains("<a href='http://portal/login?x'", html3);
            Assert.Contains("Ultimo Archivo cargado: ultimo.txt", html3);
            Assert.Contains("<span>Procesando</span>", html3);
            // ConvertirListaAHtml3 shortens the 60-character error to its first 50 characters plus
            // three dots.
            Assert.Contains(new string('e', 50) + "...", html3);
            // With an empty file name and URL, the last-file line is left out.
            Assert.DoesNotContain("Ultimo Archivo cargado", ManejoAPI.ConvertirListaAHtml3(lista, "", ""));

            // Expects one row per dictionary and one cell per value, here a then b.
            string tabla = ManejoAPI.CrearHtmlDesdeJson(new List<Dictionary<string, string>>
                { new Dictionary<string, string> { ["columna1"] = "a", ["columna2"] = "b" } });
            Assert.Contains("<tr><td>a</td><td>b</td></tr>", tabla);
        }
    }
}
