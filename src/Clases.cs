/*
 * Plain data classes nested in one container class: login credentials and the access/refresh token
 * pair, a base64 file upload payload, per-file processing results with their error list, web
 * access settings and file status. The only behaviour is the results constructor, which starts the
 * error list empty so callers can add errors without a null check.
 */
using System;
using System.Collections.Generic;

namespace InterfaceWAdvanced
{
    public class Clases
    {       

        public class paramsLogin
        {
            public string UserName { get; set; }
            public string Password { get; set; }
            public string Proyecto { get; set; }
        }

        public class paramsPostCargarArchivo
        {
            public string ArchivoBase64 { get; set; }
        }

        public class ParamValidRefreshToken
        {
            public string UserName { get; set; }
            public string RefreshToken { get; set; }
        }

        /// <summary>
        /// frmLogin treats a null instance of this class as a failed login, so a non-null one means
        /// the token pair was obtained.
        /// </summary>
        public class Rtalogin
        {
          
            public string RefreshToken { get; set; }
            public string AccessToken { get; set; }
        }

        public class ErrorResultadoProcesamientoArchivoDespacho
        {
            public int Codigo { get; set; }
            public string Descripcion { get; set; }
        }

        public class ResultadoProcesamientoArchivoDespacho
        {
            public string NombreArchivo { get; set; }
            public int ArchivoID { get; set; }
            public List<ErrorResultadoProcesamientoArchivoDespacho> Errores { get; set; }
            /// <summary>
            /// Errores is never null after construction: a result with no errors has Count 0. Exito
            /// is set on its own and is not derived from Errores.
            /// </summary>
            public ResultadoProcesamientoArchivoDespacho()
            {
                Errores = new List<ErrorResultadoProcesamientoArchivoDespacho>();
            }
            public bool Exito { get; set; }
        }


        public class DatosAccesoWeb
        {
            public int Generadorid { get; set; }
            public string EmpresaId { get; set; }

            public string UserName { get; set; }
            public string Password { get; set; }
            public string Proyecto { get; set; }

            public int UsaAlphaDespachos { get; set; }
            public string CuitDespachanteAlphaDespachos { get; set; }

            public string CuitEmpresaS4 { get; set; }
            public string CodigoVerificador { get; set; }
        }

        public class EstadoArchivo
        {
            public string DescripcionProgreso { get; set; }
            /// <summary>
            /// Progreso is a float, and no range is enforced here.
            /// </summary>
            public float Progreso { get; set; }

            public string Error { get; set; }
            public string Aduana { get; set; }
            public string Subregimen { get; set; }
            public string IEXT { get; set; }
            public string Nombre { get; set; }
            public int ID { get; set; }
            /// <summary>
            /// FechaCreado and DespachoID are nullable, so "not set" can be told apart from a
            /// default date or zero.
            /// </summary>
            public DateTime? FechaCreado { get; set; }
            public int? DespachoID { get; set; }
        }
    }
}
