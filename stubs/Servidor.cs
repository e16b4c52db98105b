// Stand-in de los servicios remotos que el programa usa y que aqui no se alcanzan: el inicio de
// sesion (Account/validlogin, Account/ValidRefreshToken), la API de archivos
// (Advanced/PostCargarArchivo, Advanced/ObtenerEstadoArchivos), el segundo inicio de sesion
// (mongo/api/Account/Login) y el login del portal web (login?{base64}).
// Uso: mono Servidor.exe <puerto> [archivo de cuentas, por defecto cuentas.txt junto al exe].
// Escucha en 127.0.0.1, toma las cuentas del archivo (usuario;clave por linea) y guarda en memoria
// los tokens que emite y los archivos que recibe.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servidor
{
    public static class Programa
    {
        class Archivo { public int Id; public string Nombre; public byte[] Contenido; public DateTime Fecha; }

        static Dictionary<string, string> cuentas;
        // accessToken -> (usuario, servicio que lo emitio); refreshToken -> usuario.
        static readonly Dictionary<string, Tuple<string, string>> accesos = new Dictionary<string, Tuple<string, string>>();
        static readonly Dictionary<string, string> refrescos = new Dictionary<string, string>();
        static readonly Dictionary<string, List<Archivo>> archivos = new Dictionary<string, List<Archivo>>();
        static int ultimoId;

        public static void Main(string[] args)
        {
            int puerto = int.Parse(args[0]);
            string rutaCuentas = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cuentas.txt");
            cuentas = File.ReadAllLines(rutaCuentas).Select(l => l.Trim().Split(';')).Where(p => p.Length == 2)
                .ToDictionary(p => p[0], p => p[1]);

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{puerto}/");
            listener.Start();
            Console.WriteLine($"Escuchando en http://127.0.0.1:{puerto}/");
            while (true)
            {
                var ctx = listener.GetContext();
                try { Atender(ctx); }
                catch (Exception ex) { Console.WriteLine("Error: " + ex.Message); Responder(ctx, 500, "text/plain", ex.Message); }
            }
        }

        static void Atender(HttpListenerContext ctx)
        {
            string ruta = Regex.Replace(ctx.Request.Url.AbsolutePath, "/+", "/").TrimEnd('/').ToLowerInvariant();
            string metodo = ctx.Request.HttpMethod;
            Console.WriteLine($"{metodo} {ruta}");
            JObject cuerpo = null;
            if (metodo == "POST")
            {
                string texto = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                cuerpo = string.IsNullOrWhiteSpace(texto) ? new JObject() : JObject.Parse(texto);
            }

            if (metodo == "POST" && ruta == "/account/validlogin")
                IniciarSesion(ctx, cuerpo, "auth");
            else if (metodo == "POST" && ruta == "/mongo/api/account/login")
                IniciarSesion(ctx, cuerpo, "mongo");
            else if (metodo == "POST" && ruta == "/account/validrefreshtoken")
            {
                string usuario = Valor(cuerpo, "UserName"), refresco = Valor(cuerpo, "RefreshToken");
                if (usuario != null && refresco != null && refrescos.TryGetValue(refresco, out string dueño) && dueño == usuario)
                    EmitirTokens(ctx, usuario, "auth");
                else
                    Responder(ctx, 401, "text/plain", "RefreshToken invalido");
            }
            else if (metodo == "POST" && ruta == "/advanced/postcargararchivo")
                CargarArchivo(ctx, cuerpo);
            else if (metodo == "GET" && ruta == "/advanced/obtenerestadoarchivos")
            {
                string usuario = UsuarioAutorizado(ctx);
                if (usuario == null) { Responder(ctx, 401, "text/plain", "No autorizado"); return; }
                var lista = archivos.TryGetValue(usuario, out var propios) ? propios : new List<Archivo>();
                ResponderJson(ctx, lista.Select(a => new { id = a.Id, nombre = a.Nombre, fechaCreado = a.Fecha }));
            }
            else if (metodo == "GET" && ruta == "/login")
                LoginPortal(ctx);
            else
                Responder(ctx, 404, "text/plain", "No encontrado");
        }

        static void IniciarSesion(HttpListenerContext ctx, JObject cuerpo, string servicio)
        {
            string usuario = Valor(cuerpo, "UserName"), clave = Valor(cuerpo, "Password");
            if (usuario != null && cuentas.TryGetValue(usuario, out string esperada) && esperada == clave)
                EmitirTokens(ctx, usuario, servicio);
            else
                Responder(ctx, 401, "text/plain", "Usuario o clave incorrectos");
        }

        static void EmitirTokens(HttpListenerContext ctx, string usuario, string servicio)
        {
            string acceso = Guid.NewGuid().ToString("N"), refresco = Guid.NewGuid().ToString("N");
            accesos[acceso] = Tuple.Create(usuario, servicio);
            refrescos[refresco] = usuario;
            ResponderJson(ctx, new { accessToken = acceso, refreshToken = refresco });
        }

        // Authorization: Bearer <accessToken>:<usuario>; devuelve el usuario si el token es suyo.
        static string UsuarioAutorizado(HttpListenerContext ctx)
        {
            string cabecera = ctx.Request.Headers["Authorization"] ?? "";
            if (!cabecera.StartsWith("Bearer ")) return null;
            string[] partes = cabecera.Substring(7).Split(new[] { ':' }, 2);
            if (partes.Length == 2 && accesos.TryGetValue(partes[0], out var dueño) && dueño.Item1 == partes[1])
                return partes[1];
            return null;
        }

        static void CargarArchivo(HttpListenerContext ctx, JObject cuerpo)
        {
            string usuario = UsuarioAutorizado(ctx);
            if (usuario == null) { Responder(ctx, 401, "text/plain", "No autorizado"); return; }
            string base64 = Valor(cuerpo, "ArchivoBase64");
            byte[] contenido = string.IsNullOrEmpty(base64) ? new byte[0] : Convert.FromBase64String(base64);
            if (contenido.Length == 0)
            {
                ResponderJson(ctx, new { exito = false, archivoID = 0, nombreArchivo = "",
                    errores = new[] { new { codigo = 2, descripcion = "El archivo no existe o esta vacio" } } });
                return;
            }
            var archivo = new Archivo { Id = ++ultimoId, Nombre = $"archivo{ultimoId}.txt", Contenido = contenido, Fecha = DateTime.Now };
            if (!archivos.ContainsKey(usuario)) archivos[usuario] = new List<Archivo>();
            archivos[usuario].Add(archivo);
            Console.WriteLine($"Archivo {archivo.Id} ({archivo.Nombre}, {contenido.Length} bytes) recibido de {usuario}");
            ResponderJson(ctx, new { exito = true, archivoID = archivo.Id, nombreArchivo = archivo.Nombre, errores = new object[0] });
        }

        static void LoginPortal(HttpListenerContext ctx)
        {
            string raw = ctx.Request.RawUrl, base64 = raw.Contains("?") ? raw.Substring(raw.IndexOf('?') + 1) : "";
            var datos = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (string par in Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(base64))).Split('?'))
                {
                    int igual = par.IndexOf('=');
                    if (igual > 0) datos[par.Substring(0, igual)] = par.Substring(igual + 1);
                }
            }
            catch (FormatException) { }
            if (datos.TryGetValue("accessToken", out string acceso) && datos.TryGetValue("userName", out string usuario)
                && accesos.TryGetValue(acceso, out var dueño) && dueño.Item1 == usuario && dueño.Item2 == "mongo")
                Responder(ctx, 200, "text/html; charset=utf-8", $"<html><body><h1>Portal</h1><p>Sesion iniciada: {WebUtility.HtmlEncode(usuario)}</p></body></html>");
            else
                Responder(ctx, 401, "text/plain", "Login del portal rechazado");
        }

        static string Valor(JObject cuerpo, string nombre)
        {
            JToken valor = cuerpo?.GetValue(nombre, StringComparison.OrdinalIgnoreCase);
            return valor?.Type == JTokenType.String ? (string)valor : null;
        }

        static void ResponderJson(HttpListenerContext ctx, object valor)
        {
            Responder(ctx, 200, "application/json", JsonConvert.SerializeObject(valor));
        }

        static void Responder(HttpListenerContext ctx, int estado, string tipo, string texto)
        {
            byte[] datos = Encoding.UTF8.GetBytes(texto);
            ctx.Response.StatusCode = estado;
            ctx.Response.ContentType = tipo;
            ctx.Response.ContentLength64 = datos.Length;
            ctx.Response.OutputStream.Write(datos, 0, datos.Length);
            ctx.Response.Close();
        }
    }
}
