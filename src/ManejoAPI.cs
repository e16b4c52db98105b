/*
 * Wraps the JSON-over-HTTP calls to an authentication service and a file-processing API, and
 * renders their results as HTML. The login methods post credentials, or first a refresh token with
 * a fallback to credentials, through WebClient and parse the reply into Rtalogin. IniciarSesion
 * builds on ObtenerRtaLoginApiADV and saves the user's settings when a token comes back. A token
 * is then sent as a Bearer header by PostLogin, PostCargarArchivo and ObtenerEstadoArchivos, which
 * catch their network errors and flag a 401 as code 1 instead of throwing. The ConvertirListaAHtml
 * variants render the List<EstadoArchivo> that ObtenerEstadoArchivos returns, and
 * ObtenerUrlLoginS4Web builds the link used by the third variant.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using static InterfaceWAdvanced.Clases;

namespace InterfaceWAdvanced
{
    /// <summary>
    /// Stateless static class: the only shared members are the logger and the host values read from
    /// Configuracion, and each request opens and disposes its own WebClient, so calls do not depend
    /// on one another.
    /// </summary>
    public static class ManejoAPI
    {
        /// <summary>
        /// The logger is registered under Program's type, so entries from this class appear under
        /// that logger's name and follow its configuration.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Credential-only login that returns just the access token. It sends the same request as
        /// the first branch of ObtenerRtaLoginApiADV but catches nothing, so network, HTTP-status
        /// and JSON failures reach the caller as exceptions.
        /// </summary>
        public static String XX_NO__ObtenerTokenApiADV(DatosAccesoWeb DatosAccesoWeb)
        {
            paramsLogin body = new paramsLogin()
            {
                UserName = DatosAccesoWeb.UserName,
                Password = DatosAccesoWeb.Password,
                Proyecto = DatosAccesoWeb.Proyecto
            };
            var jsonRequest = JsonConvert.SerializeObject(body, Formatting.Indented);

            // HostAuth is joined by plain concatenation, so it needs a trailing slash for the path
            // to read ".../Account/validlogin".
            String urlRecurso = Configuracion.HostAuth + "Account/validlogin";
            var requestContentType = "application/json"; var requestVerb = "POST";
            byte[] byteArray = Encoding.UTF8.GetBytes(jsonRequest);
            byte[] byteArrayResponse;
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = requestContentType;
                // UploadData throws a WebException for a non-success HTTP status, so a rejected
                // request never reaches the parsing below.
                byteArrayResponse = client.UploadData(urlRecurso, requestVerb, byteArray);
            }
            string jsonResponde = Encoding.UTF8.GetString(byteArrayResponse);
            // The reply is parsed with a camelCase contract resolver into Rtalogin; only its
            // AccessToken is returned, and the refresh token is discarded.
            JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() };
            Rtalogin respuesta = JsonConvert.DeserializeObject<Rtalogin>(jsonResponde, settings);
            return respuesta.AccessToken;
        }

        /// <summary>
        /// Returns a full Rtalogin, including the refresh token, by one of two routes. A null or
        /// empty _RefreshToken selects credential login. Otherwise the refresh token is tried
        /// first, and any failure of that attempt falls back to a credential login, so a caller
        /// holding a stale refresh token still gets a fresh answer when the stored credentials are
        /// valid.
        /// </summary>
        public static Rtalogin ObtenerRtaLoginApiADV(DatosAccesoWeb DatosAccesoWeb, string _RefreshToken)
        {
            Rtalogin respuesta = null;
            // IsNullOrEmpty treats null and "" alike, and the fallback below relies on this by
            // passing "" to force the credential branch.
            if (string.IsNullOrEmpty(_RefreshToken))
            {
                paramsLogin body = new paramsLogin()
                {
                    UserName = DatosAccesoWeb.UserName,
                    Password = DatosAccesoWeb.Password,
                    Proyecto = DatosAccesoWeb.Proyecto
                };
                var jsonRequest = JsonConvert.SerializeObject(body, Formatting.Indented);

                String urlRecurso = Configuracion.HostAuth + "Account/validlogin";
                var requestContentType = "application/json"; var requestVerb = "POST";
                byte[] byteArray = Encoding.UTF8.GetBytes(jsonRequest);
                byte[] byteArrayResponse;
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = requestContentType;
                    // Errors in the credential branch are not caught in this method, so they
                    // propagate to the caller; IniciarSesion handles them in its own catch block.
                    byteArrayResponse = client.UploadData(urlRecurso, requestVerb, byteArray);
                }
                string jsonResponde = Encoding.UTF8.GetString(byteArrayResponse);
                JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() };
                respuesta = JsonConvert.DeserializeObject<Rtalogin>(jsonResponde, settings);
            }
            else
            {
                // The refresh request carries only the user name and the refresh token. Password
                // and Proyecto are not sent.
                ParamValidRefreshToken paramsloginRefrest = new ParamValidRefreshToken()
                {
                    UserName = DatosAccesoWeb.UserName,
                    RefreshToken = _RefreshToken
                };
                var jsonRequestLoginRefresh = JsonConvert.SerializeObject(paramsloginRefrest, Formatting.Indented);

                // Refresh validation uses the same HostAuth base as credential login, with the
                // path Account/ValidRefreshToken.
                String urlRecursoValidRefresh = Configuracion.HostAuth + "Account/ValidRefreshToken";
                var requestContentTypeRefresh = "application/json"; var requestVerbRefresh = "POST";
                byte[] byteArrayRefresh = Encoding.UTF8.GetBytes(jsonRequestLoginRefresh);
                byte[] byteArrayResponseRefresh;
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = requestContentTypeRefresh;

                    // The try covers the request, the decoding and the deserialization, so a
                    // failure in any of the three triggers the credential fallback.
                    try
                    {
                        byteArrayResponseRefresh = client.UploadData(urlRecursoValidRefresh, requestVerbRefresh, byteArrayRefresh);

                        string jsonResponseRefresh = Encoding.UTF8.GetString(byteArrayResponseRefresh);
                        JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() };
                        respuesta = JsonConvert.DeserializeObject<Rtalogin>(jsonResponseRefresh, settings);
                    }
                    catch (Exception)
                    {
                        log.Info("RefreshToken Invalido");

                        // The recursive call passes "", which takes the credential branch, so the
                        // recursion is at most one level deep. Exceptions from that credential
                        // login are not caught by this catch and escape to the caller.
                        respuesta = ObtenerRtaLoginApiADV(DatosAccesoWeb, "");
                    }
                }



            }

            return respuesta;
        }
        /// <summary>
        /// Interactive login for a user name and password. Proyecto is fixed to "2" and no refresh
        /// token is passed, so it always performs a credential login. Mensaje starts empty and
        /// gains text only on failure. The return value is null when the request itself throws, so
        /// callers check both Rta and Mensaje.
        /// </summary>
        public static Rtalogin IniciarSesion(string usuario,string clave, out string Mensaje)
        {
            Rtalogin Rta = null;
            Mensaje = string.Empty;

            try
            {
                 Rta = ObtenerRtaLoginApiADV(new DatosAccesoWeb() { UserName = usuario, Password = clave, Proyecto = "2" }, String.Empty);
                // This is logged after the request returns but before the token is checked, so
                // rejected logins are logged too.
                log.Info($"Login {usuario}");
                // An AccessToken equal to string.Empty counts as a rejected login, and the
                // response's ToString() text is appended to Mensaje as the explanation.
                if (Rta.AccessToken == string.Empty)
                {
                    Mensaje += Rta.ToString();
                }
                else
                {
                    // On success the user name is written to the app setting "usuarioadv". The
                    // setting "claveadv" receives what SecurityServices.Set returns for the
                    // password, the key string and 256, not the password as given.
                    SettingServices setting = new SettingServices();
                    setting.AddUpdateAppSettings("usuarioadv", usuario);
                    setting.AddUpdateAppSettings("claveadv", SecurityServices.Set(clave, "CLAVE_CIFRADO_PLACEHOLDER", 256));
                    log.Info($"Login Exitoso");
                }
            }
            catch (Exception e)
            {
                // Any exception lands here, whether from the network, the HTTP status, the JSON or
                // the settings write. Only its message is logged, and Rta keeps whatever was
                // assigned before the failure: null if the request failed, or the parsed answer if
                // saving the settings failed.
                log.Error(e.Message);
                Mensaje += "Error al iniciar sesion";
            }
            return Rta;

        }

        /// <summary>
        /// Same two-branch logic as ObtenerRtaLoginApiADV, but the credential login goes to
        /// HostMongo + "api/Account/Login". Refresh validation still posts to HostAuth's
        /// Account/ValidRefreshToken. The fallback recurses into this method, so it logs in again
        /// against HostMongo.
        /// </summary>
        public static Rtalogin ObtenerRtaLoginApiMongo(DatosAccesoWeb DatosAccesoWeb, string _RefreshToken)
        {
            Rtalogin respuesta = null;
            if (string.IsNullOrEmpty(_RefreshToken))
            {
                paramsLogin body = new paramsLogin()
                {
                    UserName = DatosAccesoWeb.UserName,
                    Password = DatosAccesoWeb.Password,
                    Proyecto = DatosAccesoWeb.Proyecto
                };
                var jsonRequest = JsonConvert.SerializeObject(body, Formatting.Indented);


                // HostMongo is joined by concatenation, so it needs a trailing slash before
                // "api/Account/Login".
                String urlRecurso = Configuracion.HostMongo + "api/Account/Login";
                var requestContentType = "application/json"; var requestVerb = "POST";
                byte[] byteArray = Encoding.UTF8.GetBytes(jsonRequest);
                byte[] byteArrayResponse;
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = requestContentType;
                    byteArrayResponse = client.UploadData(urlRecurso, requestVerb, byteArray);
                }
                string jsonResponde = Encoding.UTF8.GetString(byteArrayResponse);
                JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() };
                respuesta = JsonConvert.DeserializeObject<Rtalogin>(jsonResponde, settings);
            }
            else
            {
                ParamValidRefreshToken paramsloginRefrest = new ParamValidRefreshToken()
                {
                    UserName = DatosAccesoWeb.UserName,
                    RefreshToken = _RefreshToken
                };
                var jsonRequestLoginRefresh = JsonConvert.SerializeObject(paramsloginRefrest, Formatting.Indented);

                String urlRecursoValidRefresh = Configuracion.HostAuth + "Account/ValidRefreshToken";
                var requestContentTypeRefresh = "application/json"; var requestVerbRefresh = "POST";
                byte[] byteArrayRefresh = Encoding.UTF8.GetBytes(jsonRequestLoginRefresh);
                byte[] byteArrayResponseRefresh;
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = requestContentTypeRefresh;

                    try
                    {
                        byteArrayResponseRefresh = client.UploadData(urlRecursoValidRefresh, requestVerbRefresh, byteArrayRefresh);

                        string jsonResponseRefresh = Encoding.UTF8.GetString(byteArrayResponseRefresh);
                        JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() };
                        respuesta = JsonConvert.DeserializeObject<Rtalogin>(jsonResponseRefresh, settings);
                    }
                    catch (Exception)
                    {
                        log.Info("RefreshToken Invalido");

                        // Passing "" forces the HostMongo credential branch. As in the ADV
                        // variant, an exception from that branch is not caught here.
                        respuesta = ObtenerRtaLoginApiMongo(DatosAccesoWeb, "");
                    }
                }



            }

            return respuesta;
        }

        /// <summary>
        /// Packs the tokens and user name into one Base64 string for ObtenerUrlLoginS4Web. For
        /// example, accessToken "a", refreshToken "r" and userName "u" give
        /// "accessToken=a?refreshToken=r?userName=u?loginAutomatico=true", whose UTF-8 bytes are
        /// then Base64-encoded. On an exception it logs the message and returns null.
        /// </summary>
        private static String ConvertirDatosLoginBase64(string accessToken,string refreshToken,string userName)
        {
            try
            {
                StringBuilder sb=new StringBuilder();
                // The fields are separated by '?' rather than '&', and the values are inserted
                // exactly as given.
                sb.AppendFormat("accessToken={0}?refreshToken={1}", accessToken, refreshToken);
                sb.AppendFormat("?userName={0}", userName);
                // The flag is always appended as the literal text "loginAutomatico=true"; no
                // argument changes it.
                sb.AppendFormat("?loginAutomatico=true");
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(sb.ToString()));
            }
            catch (Exception ex)
            {
                log.Error($"Error: {ex.Message}");
                return null;
            }

        }
        /// <summary>
        /// Reads the whole file as text and returns the Base64 of that text's UTF-8 bytes, or null
        /// when the file is missing or cannot be read. ReadAllText decodes using a byte-order mark
        /// if one is present, otherwise UTF-8. The result therefore encodes the decoded text
        /// re-encoded as UTF-8, not the raw file bytes.
        /// </summary>
        private static string ConvertirArchivoATextoBase64(string fullPath)
        {
            try
            {
                if (!System.IO.File.Exists(fullPath))
                {
                    // This is thrown only to reach the catch below, which turns a missing file
                    // into a null return like any other read error.
                    throw new System.IO.FileNotFoundException("El archivo no existe.", fullPath);
                }

                // Leer el contenido del archivo como texto
                string textoArchivo = System.IO.File.ReadAllText(fullPath);

                // Convertir el texto a Base64
                return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(textoArchivo));
            }
            catch (Exception ex)
            {
                // This helper writes its error to the console rather than to the log4net logger,
                // so the failure does not appear in the log4net output.
                Console.WriteLine($"Error: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Despite its name, this uploads a file to HostApi's /Advanced/PostCargarArchivo using
        /// Token_User as a Bearer token; datosAccesoWeb is not used. It never throws for network
        /// errors. It returns the server's parsed answer when a body arrives, and otherwise a
        /// failure result with one error whose Codigo is 1 for a recognised 401 and 0 for anything
        /// else.
        /// </summary>
        public static ResultadoProcesamientoArchivoDespacho PostLogin(string FilePath, string Token_User, DatosAccesoWeb datosAccesoWeb)
        {
            log.Info($"ProcesamientoArchivoDespacho Filepath?{FilePath} ");
            
            // Convertir el archivo a Base64
             
            var ArchivoBase64 = ConvertirArchivoATextoBase64(FilePath);

            paramsPostCargarArchivo paramsPostCargarArchivo = new paramsPostCargarArchivo()
            {
                ArchivoBase64 = ArchivoBase64
            };
            
            var jsonRequestPostCargaArchivo = JsonConvert.SerializeObject(paramsPostCargarArchivo, Formatting.Indented);
            // eRr stays 0 unless the failure is recognised as unauthorized, and it becomes the
            // Codigo of the error built below.
            int eRr = 0;
            string host = Configuracion.HostApi;
            log.Info($"host Utilizado: {host}");

            string path = "/Advanced/PostCargarArchivo";
            // The path starts with '/', so a HostApi ending in a slash yields a double slash in
            // the URL.
            String urlRecurso = $"{host}{path}";

            var requestContentType = "application/json";
            var requestVerb = "POST";
            byte[] byteArray = Encoding.UTF8.GetBytes(jsonRequestPostCargaArchivo);
            byte[] byteArrayResponse = null;

            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = requestContentType;
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + Token_User;
               
                try
                {
                    // Realizar la solicitud HTTP
                    byteArrayResponse = client.UploadData(urlRecurso, requestVerb, byteArray);
                }
                catch (WebException ex)
                {
                    // A 401 is detected by searching the exception message text, so any message
                    // containing "401" counts. A 401 is only flagged here, not logged.
                    if (ex.Message.Contains("401"))
                    {
                        eRr = 1;
                    }
                    else
                    {

                        // Manejo de errores HTTP
                        log.Error($"Error de red: {ex.Message}");

                        // Acceder a la respuesta del error si existe
                        HttpWebResponse errorResponse = ex.Response as HttpWebResponse;
                        // ex.Response is null when no HTTP reply came back, as with DNS or
                        // connection failures, so the status code is logged only when the server
                        // actually answered.
                        if (errorResponse != null)
                        {
                            log.Error($"Código de estado HTTP: {(int)errorResponse.StatusCode} - {errorResponse.StatusCode}");

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Manejar otros errores inesperados
                    log.Error($"Error inesperado: {ex.Message}");
                }
            }

            // Convertir la respuesta en un objeto
            ResultadoProcesamientoArchivoDespacho respuesta = null;
            // Every exception was caught above, so a null byteArrayResponse is the only signal
            // that the request failed.
            if (byteArrayResponse != null)
            {
                string jsonResponse = Encoding.UTF8.GetString(byteArrayResponse);
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                };
                respuesta = JsonConvert.DeserializeObject<ResultadoProcesamientoArchivoDespacho>(jsonResponse, settings);
            }
            else
            {

                // With a 401, this gives Errores = [{Codigo 1, Descripcion "Error"}]; any other
                // failure gives Codigo 0 with the same text.
                var er = new ErrorResultadoProcesamientoArchivoDespacho()
                {
                    Codigo = eRr,
                    Descripcion = "Error"
                };
                var err = new List<ErrorResultadoProcesamientoArchivoDespacho>()
                {
                    er
                };
                // The failure result has ArchivoID 0, an empty NombreArchivo and Exito explicitly
                // set to false.
                respuesta = new ResultadoProcesamientoArchivoDespacho()
                {
                    ArchivoID = 0,
                    Errores=err,
                    NombreArchivo="",
                    Exito=false
                };
            }


            
            return respuesta;
        }

        /// <summary>
        /// Builds HostS4 + "/login?" + the packed Base64 data. For example, HostS4 "H" and Base64
        /// text "B" give "H/login?B". If ConvertirDatosLoginBase64 returned null, the interpolation
        /// yields "H/login?".
        /// </summary>
        public static String ObtenerUrlLoginS4Web(string accessToken,string refreshToken,string UserName, string HostS4)
        {
            StringBuilder sb=new StringBuilder();
            var datoslogin = ConvertirDatosLoginBase64(accessToken, refreshToken,UserName);
            sb.Append($"{HostS4}/login?{datoslogin}");
            return sb.ToString();
        }

        /// <summary>
        /// Performs the same upload as PostLogin with the same 401 flagging and failure result, but
        /// it takes no DatosAccesoWeb and skips the path and host log lines.
        /// </summary>
        public static ResultadoProcesamientoArchivoDespacho PostCargarArchivo( string FilePath, string Token_User)
        {
            // Convertir el archivo a Base64
            var ArchivoBase64 = ConvertirArchivoATextoBase64(FilePath);
            paramsPostCargarArchivo paramsPostCargarArchivo = new paramsPostCargarArchivo()
            {
                ArchivoBase64 = ArchivoBase64
            };

            var jsonRequestPostCargaArchivo = JsonConvert.SerializeObject(paramsPostCargarArchivo, Formatting.Indented);
            int eRr = 0;

            var host = Configuracion.HostApi;

            string path = "/Advanced/PostCargarArchivo";
            String urlRecurso = $"{host}{path}";

            var requestContentType = "application/json";
            var requestVerb = "POST";
            byte[] byteArray = Encoding.UTF8.GetBytes(jsonRequestPostCargaArchivo);
            byte[] byteArrayResponse = null;

            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = requestContentType;
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + Token_User;
                try
                {
                    // Realizar la solicitud HTTP
                    byteArrayResponse = client.UploadData(urlRecurso, requestVerb, byteArray);
                }
                catch (WebException ex)
                {
                    // Every WebException is logged here first, including a 401, unlike PostLogin,
                    // which stays silent on 401.
                    log.Error($"Error de red: {ex.Message}");
                    if (ex.Message.Contains("401"))                   
                         eRr = 1;
                    else
                    {

                        // Manejo de errores HTTP
                        log.Error($"Error de red: {ex.Message}");

                        // Acceder a la respuesta del error si existe
                        HttpWebResponse errorResponse = ex.Response as HttpWebResponse;
                        if (errorResponse != null)
                        {
                            log.Error($"Código de estado HTTP: {(int)errorResponse.StatusCode} - {errorResponse.StatusCode}");

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Manejar otros errores inesperados
                    log.Error($"Error inesperado: {ex.Message}");
                }
            }

            // Convertir la respuesta en un objeto
            ResultadoProcesamientoArchivoDespacho respuesta = null;
            

            if (byteArrayResponse != null)
            {
                string jsonResponse = Encoding.UTF8.GetString(byteArrayResponse);
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                };
                respuesta = JsonConvert.DeserializeObject<ResultadoProcesamientoArchivoDespacho>(jsonResponse, settings);
            }
            else
            {
                var er = new ErrorResultadoProcesamientoArchivoDespacho()
                {
                    Codigo = eRr,
                    Descripcion = "Error"
                };
                var err = new List<ErrorResultadoProcesamientoArchivoDespacho>()
                {
                    er
                };
                // Unlike PostLogin's failure result, Exito is not assigned here, so it keeps the
                // type's default value.
                respuesta = new ResultadoProcesamientoArchivoDespacho()
                {
                    ArchivoID = 0,
                    Errores = err,
                    NombreArchivo = ""
                };
            }

            return respuesta;
        }
        /// <summary>
        /// Fetches the file-status list with a GET to HostApi's /Advanced/ObtenerEstadoArchivos. It
        /// returns null on any failure, and an empty list when the server sends an empty JSON
        /// array. EreAutorized is 1 only for a recognised 401 and 0 otherwise, including other
        /// failures, so a null list with 0 means a non-authorization error.
        /// </summary>
        public static List<EstadoArchivo> ObtenerEstadoArchivos(string Token_User, DatosAccesoWeb datosAccesoWeb, out int EreAutorized)
        {
            int eRr=0;
            var host=Configuracion.HostApi;

            string path= "/Advanced/ObtenerEstadoArchivos";
            String urlRecurso = $"{host}{path}";

            byte[] byteArrayResponse = null;
            using (var client = new WebClient())
            {
                // No Content-Type is set because DownloadData issues a GET without a body.
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + Token_User;
                try
                {
                    // Realizar la solicitud HTTP
                    byteArrayResponse = client.DownloadData(urlRecurso);
                }
                catch (WebException ex)
                {
                    if (ex.Message.Contains("401"))
                    {
                        eRr = 1;
                    }
                    else
                    {

                        // Manejo de errores HTTP
                        log.Error($"Error de red: {ex.Message}");

                        // Acceder a la respuesta del error si existe
                        HttpWebResponse errorResponse = ex.Response as HttpWebResponse;
                        if (errorResponse != null)
                        {
                            log.Error($"Código de estado HTTP: {(int)errorResponse.StatusCode} - {errorResponse.StatusCode}");

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Manejar otros errores inesperados
                    log.Error($"Error inesperado: {ex.Message}");
                }
            }

            
            List<EstadoArchivo> respuesta = null;
            // Convertir la respuesta en un objeto
            if (byteArrayResponse != null)
            {
                string jsonResponse = Encoding.UTF8.GetString(byteArrayResponse);
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                };
                respuesta = JsonConvert.DeserializeObject<List<EstadoArchivo>>(jsonResponse, settings);
            }
            // Every path reaches this assignment, because all exceptions are caught above, so the
            // out parameter is always set.
            EreAutorized = eRr;

            
            return respuesta;
        }

        /// <summary>
        /// Renders a two-column HTML table from a list of dictionaries. Each row must contain the
        /// keys "columna1" and "columna2", otherwise the dictionary indexer throws
        /// KeyNotFoundException. An empty list yields the header row only. Rows are added by string
        /// concatenation, so each row copies the whole HTML built so far.
        /// </summary>
        public static string CrearHtmlDesdeJson(List<Dictionary<string, string>> data)
        {
            string html = @"
            <!DOCTYPE html>
            <html>
            <head>
                <style>
                    table { border-collapse: collapse; width: 100%; }
                    th, td { border: 1px solid black; padding: 8px; text-align: left; }
                    th { background-color: #f2f2f2; }
                </style>
            </head>
            <body>
                <table>
                    <tr>
                        <th>Columna 1</th>
                        <th>Columna 2</th>
                    </tr>";

            foreach (var row in data)
            {
                html += $"<tr><td>{row["columna1"]}</td><td>{row["columna2"]}</td></tr>";
            }

            html += @"
                </table>
            </body>
            </html>";
            return html;

        }
        /// <summary>
        /// Renders an HTML table fragment, without html or head tags, with ten fixed columns and
        /// one row per EstadoArchivo. A null text or nullable field is written as "N/A".
        /// FechaCreado uses the pattern yyyy-MM-dd HH:mm:ss with a 24-hour clock. An empty list
        /// gives the header and an empty tbody.
        /// </summary>
        public static string ConvertirListaAHtml(List<EstadoArchivo> lista)
        {
            StringBuilder html = new StringBuilder();

            html.Append("<table border='1'>");
            html.Append("<thead>");
            html.Append("<tr>");
            html.Append("<th>ID</th>");
            html.Append("<th>Nombre</th>");
            html.Append("<th>Descripción Progreso</th>");
            html.Append("<th>Progreso</th>");
            html.Append("<th>Error</th>");
            html.Append("<th>Aduana</th>");
            html.Append("<th>Subregimen</th>");
            html.Append("<th>IEXT</th>");
            html.Append("<th>Fecha Creado</th>");
            html.Append("<th>Despacho ID</th>");
            html.Append("</tr>");
            html.Append("</thead>");
            html.Append("<tbody>");

            foreach (var estado in lista)
            {
                html.Append("<tr>");
                html.AppendFormat("<td>{0}</td>", estado.ID);
                html.AppendFormat("<td>{0}</td>", estado.Nombre ?? "N/A");
                html.AppendFormat("<td>{0}</td>", estado.DescripcionProgreso ?? "N/A");
                // Progreso is written as its plain value, with no "%" suffix, unlike
                // ConvertirListaAHtml2.
                html.AppendFormat("<td>{0}</td>", estado.Progreso);
                html.AppendFormat("<td>{0}</td>", estado.Error ?? "N/A");
                html.AppendFormat("<td>{0}</td>", estado.Aduana ?? "N/A");
                html.AppendFormat("<td>{0}</td>", estado.Subregimen ?? "N/A");
                html.AppendFormat("<td>{0}</td>", estado.IEXT ?? "N/A");
                html.AppendFormat("<td>{0}</td>", estado.FechaCreado?.ToString("yyyy-MM-dd HH:mm:ss") ?? "N/A");
                html.AppendFormat("<td>{0}</td>", estado.DespachoID?.ToString() ?? "N/A");
                html.Append("</tr>");
            }

            html.Append("</tbody>");
            html.Append("</table>");

            return html.ToString();
        }

        /// <summary>
        /// Renders a complete HTML page with inline CSS and the same ten columns as
        /// ConvertirListaAHtml. It differs in adding a "%" after Progreso and in colouring the
        /// Error cell with a success or error class.
        /// </summary>
        public static string ConvertirListaAHtml2(List<EstadoArchivo> lista)
        {
            StringBuilder html = new StringBuilder();

            html.Append("<!DOCTYPE html>");
            html.Append("<html lang='en'>");
            html.Append("<head>");
            html.Append("<meta charset='UTF-8'>");
            html.Append("<meta name='viewport' content='width=device-width, initial-scale=1.0'>");
            html.Append("<title>Estado de Archivos</title>");
            html.Append("<style>");
            html.Append(@"
        body {
            font-family: Arial, sans-serif;
            margin: 0;
            padding: 0;
            background-color: #f9f9f9;
        }

        .container {
            max-width: 600px;
            margin: 20px auto;
            padding: 20px;
            background: #fff;
            border-radius: 8px;
            box-shadow: 0 2px 10px rgba(0, 0, 0, 0.1);
        }

        header h1 {
            margin: 0;
            font-size: 20px;
            color: #333;
        }

        .processing-section {
            background: #f1f1f1;
            padding: 15px;
            border-radius: 4px;
        }

        .processing-status {
            display: flex;
            justify-content: space-between;
            align-items: center;
            margin-bottom: 10px;
        }

        .file-identifier {
            color: #333;
        }

        .status-icon {
            font-size: 18px;
        }

        .status-icon.error {
            color: red;
        }

        .status-icon.success {
            color: green;
        }
        
        table {
            width: 100%;
            border-collapse: collapse;
        }

        th, td {
            border: 1px solid #ddd;
            padding: 8px;
        }

        th {
            background-color: #f2f2f2;
            text-align: left;
        }
    ");
            html.Append("</style>");
            html.Append("</head>");
            html.Append("<body>");

            html.Append("<div class='container'>");
            html.Append("<header><h1>Estado de Archivos</h1></header>");

            html.Append("<table class='processing-section'>");
            html.Append("<thead>");
            html.Append("<tr class='processing-status'>");
            html.Append("<th class='file-identifier'>ID</th>");
            html.Append("<th class='file-identifier'>Nombre</th>");
            html.Append("<th class='file-identifier'>Descripción Progreso</th>");
            html.Append("<th class='file-identifier'>Progreso</th>");
            html.Append("<th class='file-identifier'>Error</th>");
            html.Append("<th class='file-identifier'>Aduana</th>");
            html.Append("<th class='file-identifier'>Subregimen</th>");
            html.Append("<th class='file-identifier'>IEXT</th>");
            html.Append("<th class='file-identifier'>Fecha Creado</th>");
            html.Append("<th class='file-identifier'>Despacho ID</th>");
            html.Append("</tr>");
            html.Append("</thead>");
            html.Append("<tbody>");

            foreach (var estado in lista)
            {
                html.Append("<tr>");
                html.AppendFormat("<td>{0}</td>", estado.ID);
                html.AppendFormat("<td>{0}</td>", estado.Nombre ?? "N/A");
                html.AppendFormat("<td>{0}</td>", estado.DescripcionProgreso ?? "N/A");
                // A Progreso of 45 renders as "45%".
                html.AppendFormat("<td>{0}%</td>", estado.Progreso);
                // The class and the text are chosen separately. A null Error gives class success
                // and text "OK", an empty Error gives class success with an empty cell, and "X"
                // gives class error with text "X".
                html.AppendFormat("<td class='status-icon {0}'>{1}</td>", string.IsNullOrEmpty(estado.Error) ? "success" : "error", estado.Error ?? "OK");
                html.AppendFormat("<td>{0}</td>", estado.Aduana ?? "N/A");
                html.AppendFormat("<td>{0}</td>", estado.Subregimen ?? "N/A");
                html.AppendFormat("<td>{0}</td>", estado.IEXT ?? "N/A");
                html.AppendFormat("<td>{0}</td>", estado.FechaCreado?.ToString("yyyy-MM-dd HH:mm:ss") ?? "N/A");
                html.AppendFormat("<td>{0}</td>", estado.DespachoID?.ToString() ?? "N/A");
                html.Append("</tr>");
            }

            html.Append("</tbody>");
            html.Append("</table>");
            html.Append("</div>");
            html.Append("</body>");
            html.Append("</html>");

            return html.ToString();
        }

        /// <summary>
        /// Renders a page of status cards, one per EstadoArchivo, headed by a link to UrlLoginS4
        /// and an optional note naming the last uploaded file. Each card shows a status label, an
        /// icon, IEXT, Subregimen, Aduana and FechaCreado. When Error is set, it also shows a
        /// truncated error with a toggle that reveals the full text through the script appended at
        /// the end.
        /// </summary>
        public static string ConvertirListaAHtml3(List<EstadoArchivo> lista, string UltimoArchivoEnviadoConEstado, string UrlLoginS4)
        {
            StringBuilder html = new StringBuilder();

            html.Append("<!DOCTYPE html>");
            html.Append("<html lang='en'>");
            html.Append("<head>");
            html.Append("<meta charset='UTF-8'>");
            html.Append("<meta name='viewport' content='width=device-width, initial-scale=1.0'>");
            html.Append("<title>Estado de Archivos</title>");
            html.Append("<style>");
            html.Append(@"
        body {
            font-family: Arial, sans-serif;
            margin: 0;
            padding: 0;
            background-color: #f9f9f9;
        }
        .container {
            max-width: 600px;
            margin: 20px auto;
            padding: 20px;
            background: #fff;
            border-radius: 8px;
            box-shadow: 0 2px 10px rgba(0, 0, 0, 0.1);
        }
        header h1 {
            margin: 0;
            font-size: 20px;
            color: #333;
        }
        .upload-section {
            margin-bottom: 20px;
        }
        .file-name {
            background: #e0f7fa;
            padding: 10px;
            border-radius: 4px;
            margin-bottom: 10px;
            color: #00796b;
            text-align: center;
        }
        .button-group {
            display: flex;
            gap: 10px;
            justify-content: center;
            margin-bottom: 15px;
        }
        .btn {
            padding: 10px 20px;
            border: none;
            border-radius: 4px;
            font-size: 14px;
            cursor: pointer;
            color: white;
        }
        .green-btn {
            background: #4caf50;
        }
        .blue-btn {
            background: #2196f3;
        }
        .search-bar {
            width: 100%;
            padding: 10px;
            border: 1px solid #ccc;
            border-radius: 4px;
            margin-bottom: 20px;
        }
        .processing-section {
            background: #f1f1f1;
            padding: 15px;
            border-radius: 4px;
        }
        .processing-status {
            display: flex;
            justify-content: space-between;
            align-items: center;
            margin-bottom: 10px;
        }
        .file-identifier {
            color: #333;
        }
        .status-icon {
            font-size: 18px;
        }
        .status-icon.error {
            color: red;
        }
        .status-icon.success {
            color: green;
        }
        .status-icon.process {
            color: blue;
        }
        .details p {
            margin: 5px 0;
        }

    ");
            html.Append("</style>");
            html.Append("</head>");
            html.Append("<body>");
            // UrlLoginS4 is inserted into href exactly as given, for example a URL built by
            // ObtenerUrlLoginS4Web, and target='_blank' opens it in a new tab.
            html.Append("<a href='" + UrlLoginS4 + "'   target='_blank'> Hacer clic aquí para iniciar sesión</a> ");
            html.Append("<div class='container'>");
            html.Append("<div class='container'>");
            html.Append("<header>");
            html.Append("<h1>Estado de Archivos Enviados</h1>");
            html.Append("</header>");
            html.Append("<div class='upload-section'>");
            // The note is omitted only when UltimoArchivoEnviadoConEstado equals string.Empty.
            if (UltimoArchivoEnviadoConEstado!=string.Empty)
                html.Append("<p class='file-name'>Ultimo Archivo cargado: " + UltimoArchivoEnviadoConEstado + "</p>");
            html.Append("</div>");
            

            foreach (var estado in lista)
            {
                html.Append("<div class='processing-section'>");
                html.Append("<p class='processing-status'>");
                // A card is labelled "Completo" when DespachoID has a value. Without DespachoID it
                // is labelled "Procesando" when Error is null or empty, and "Incompleto"
                // otherwise.
                if (estado.DespachoID is null)
                    html.AppendFormat("<span>{0}</span>", string.IsNullOrEmpty(estado.Error) ? "Procesando" : "Incompleto");
                else
                    html.AppendFormat("<span>Completo</span>");
                html.AppendFormat("<span class='file-identifier'>ID Sistema: {0}</span>", estado.ID);
                // The in-progress icon requires Error to be exactly null. An Error of "" with no
                // DespachoID falls to the else branch and shows the success icon beside the label
                // "Procesando".
                if (estado.Error == null && estado.DespachoID is null)
                {
                    html.AppendFormat("<span class='status-icon process'>&#8987</span>");
                }
                else
                {
                    // In this branch, a null or empty Error gives class success with the first
                    // entity, and any other Error gives class error with the second.
                    html.AppendFormat("<span class='status-icon {0}'>{1}</span>", string.IsNullOrEmpty(estado.Error) ? "success" : "error", string.IsNullOrEmpty(estado.Error) ? "&#10004;" : "&#10060;");
                }
                html.Append("</p>");
                html.Append("<div class='details'>");
                // IEXT has no "N/A" fallback, so a null value prints as an empty value after the
                // label.
                html.AppendFormat("<p><b>Identificador:</b> {0}</p>", estado.IEXT);
                html.AppendFormat("<p><b>Subregimen:</b> {0} </p>", estado.Subregimen ?? "N/A");
                if (estado.Error!=null)
                {
                    // Errors longer than 50 characters are cut for the summary. An 80-character
                    // error shows its first 50 characters plus "...", while one of exactly 50 is
                    // shown whole.
                    string mostrarError= estado.Error.Length > 50
                 ? estado.Error.Substring(0, 50) +"..."
                 : estado.Error;

                    // The link passes estado.ID to mostrarErrorCompleto, and the hidden div below
                    // gets the id 'errorCompleto' + ID. The script finds the div by that same
                    // prefix, so the two must stay in step.
                    html.AppendFormat("<p><b>Aduana:</b> {0} <a href='javascript:void(0)' onclick='mostrarErrorCompleto({1})'>Más información</a></p>", mostrarError, estado.ID);
                    // The full error starts hidden through an inline display:none and is toggled
                    // by the script.
                    html.AppendFormat("<div id='errorCompleto{1}' style='display:none;'><b>Error completo:</b> {0}</div>", estado.Error, estado.ID);

                }
                html.AppendFormat("<p><b>Aduana:</b> {0}</p>", estado.Aduana ?? "N/A");
                html.AppendFormat("<p><b>Fecha Creado:</b> {0}</p>", estado.FechaCreado?.ToString("yyyy-MM-dd HH:mm:ss") ?? "N/A");
                html.Append("</div>");
                html.Append("</div>");
                html.Append("</p>");
            }
            html.Append("</div>");
            // mostrarErrorCompleto toggles the matching div between none and block. Because each
            // div starts with an inline display:none, the first click shows the full error and the
            // second hides it again.
            html.Append("              \r\n            <script type='text/javascript'>\r\n                function mostrarErrorCompleto(id) {\r\n                var errorDiv = document.getElementById('errorCompleto' + id);\r\n                if (errorDiv.style.display === 'none')\r\n                {\r\n                    errorDiv.style.display = 'block';\r\n                }\r\n                else\r\n                {\r\n                    errorDiv.style.display = 'none';\r\n                }\r\n                }\r\n            </script>");
            html.Append("</body>");
            html.Append("</html>");

            return html.ToString();
        }


    }
}
