using System;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.Data;
using System.Web;

namespace CysaRia
{
    /// <summary>
    /// Extra payload of RespuestaWS. Callers in these files use LngExtra for new ids, StrExtra for
    /// encrypted strings and ObjExtra for JSON text.
    /// </summary>
    [DataContract]
    public class DatosExtra
    {
        [DataMember]
        public Int64 LngExtra { get; set; }

        [DataMember]
        public string StrExtra { get; set; }

        [DataMember]
        public Object ObjExtra { get; set; }
    }

    /// <summary>
    /// Two access schemes are used here. The listing methods and Obtener_Empleado compare the token
    /// with a fixed value. The other methods validate a session token with
    /// Utilidades.ValidacionTokenYPermiso and read the caller from the Token JSON it returns in
    /// ObjExtra.
    /// </summary>
    public class ServicioHomeland : IServicioHomeland
    {
        /// <summary>
        /// Fixed IdNovedad values sent by the Registrar_Ingreso, Registrar_Egreso and
        /// Registrar_Franco shortcuts.
        /// </summary>
        private const int cConst_Novedad_Ingreso = 1;
        private const int cConst_Novedad_Egreso = 2;
        private const int cConst_Novedad_Franco = 3;
        /// <summary>
        /// Sent as UserId to token validation and, through Token, to every session procedure.
        /// </summary>
        const string cConst_UserId = "WSApp_HL";


        /// <summary>
        /// Computes a challenge response. First it takes the hex MD5 of the UTF-8 password. Then it
        /// takes the hex MD5 of "challenge||usuario||firstHex". The result is always 32 lowercase
        /// hex characters. Token.AplicarAlgoritmo builds the same string with the stored password
        /// in place of firstHex, so the two agree only when that stored value equals firstHex.
        /// </summary>
        public string CrearRespuesta(string challenge, string usuario, string clave)
        {
            //es esta aplicacion usamos BouncyCastle.Crypto v1.8.1.0
            //https://www.nuget.org/packages/BouncyCastle.Crypto/?_src=searchres
            byte[] encodedClaveBytes = System.Text.Encoding.UTF8.GetBytes(clave);

            Org.BouncyCastle.Crypto.Digests.MD5Digest md5ClaveOriginal = new Org.BouncyCastle.Crypto.Digests.MD5Digest();
            md5ClaveOriginal.Reset();
            md5ClaveOriginal.BlockUpdate(encodedClaveBytes, 0, encodedClaveBytes.Length);
            byte[] hashPrimerPasoBc = new byte[md5ClaveOriginal.GetDigestSize()];
            md5ClaveOriginal.DoFinal(hashPrimerPasoBc, 0);

            System.Text.StringBuilder hashClavePrimerPasoBcTxt = new System.Text.StringBuilder();
            foreach (byte c in hashPrimerPasoBc)
            {
                // "x2" writes two lowercase digits per byte and keeps leading zeros, so byte 10
                // becomes "0a". The server compares responses case-sensitively, so the case
                // matters.
                hashClavePrimerPasoBcTxt.Append(c.ToString("x2"));
            }

            // The "||" separators and the field order must match Token.AplicarAlgoritmo exactly.
            // Example: challenge "C" and user "DNI/1" hash "C||DNI/1||" followed by the
            // 32-character first hex.
            string data = string.Format("{0}||{1}||{2}", challenge, usuario, hashClavePrimerPasoBcTxt);

            byte[] encodedBytes = System.Text.Encoding.UTF8.GetBytes(data);

            Org.BouncyCastle.Crypto.Digests.MD5Digest md5 = new Org.BouncyCastle.Crypto.Digests.MD5Digest();
            md5.Reset();
            md5.BlockUpdate(encodedBytes, 0, encodedBytes.Length);
            byte[] hashSegundoPasoBc = new byte[md5.GetDigestSize()];
            md5.DoFinal(hashSegundoPasoBc, 0);


            System.Text.StringBuilder hashStringBc = new System.Text.StringBuilder();
            foreach (byte c in hashSegundoPasoBc)
            {
                hashStringBc.Append(c.ToString("x2"));
            }

            return hashStringBc.ToString();
        }

        /// <summary>
        /// Genera el challenge de inicio de sesión para el usuario indicado.
        /// </summary>
        /// <returns></returns>
        public RespuestaWS CrearChallengeLogin(string usuario, DatosCelular datos = null)
        {
            return Token.CrearChallenge(usuario, datos);
        }

        /// <summary>
        /// Retorna el token a partir del challenge y la respuesta calculada por el cliente
        /// </summary>
        /// <returns></returns>
        public RespuestaWS CrearTokenDesdeChallenge(string challenge, string respuesta, string serialDispositivo)
        {
            // Validates the challenge and response, and opens a new session.
            RespuestaWS resTk = Token.TokenDesdeChallengeYRespuesta(challenge, respuesta, serialDispositivo, cConst_UserId);

            if (!resTk.EsError)
            {
                // Only the encrypted token string goes back to the client; the Token JSON in
                // ObjExtra is not passed on.
                return new RespuestaWS
                {
                    EsError = false,
                    ExtraRespuesta = new DatosExtra { StrExtra = resTk.ExtraRespuesta.StrExtra }
                };
            }
            else
            {
                return resTk;
            }
        }

        /// <summary>
        /// Lista de Clientes
        /// </summary>
        /// <returns></returns>
        public RespuestaWS Obtener_Clientes(string token)
        {
            RespuestaWS respuesta = null;

            // Only an exact match runs the listing. Any other token returns null, not an error
            // response.
            if (token == "<TOKEN_SERVICIO>")
            {
                try
                {
                    respuesta = Cliente.Listar_Clientes();
                }
                catch (Exception ex)
                {
                    respuesta = Errores.Error_Excepcion(ex);
                }
            }

            return respuesta;
        }

        /// <summary>
        /// Lista de Objetivos
        /// </summary>
        /// <returns></returns>
        public RespuestaWS Obtener_Objetivos(string token)
        {
            RespuestaWS respuesta = null;

            if (token == "<TOKEN_SERVICIO>")
            {
                try
                {
                    respuesta = Objetivo.Listar_Objetivos();
                }
                catch (Exception ex)
                {
                    respuesta = Errores.Error_Excepcion(ex);
                }
            }

            return respuesta;
        }

        /// <summary>
        /// Obtiene un empleado
        /// </summary>
        /// <param name="dni"></param>
        /// <returns></returns>
        public RespuestaWS Obtener_Empleado(string token, string dni)
        {
            Empleado objEmpleado;

            // Same fixed-token check as the listings; a mismatch returns null. Exceptions from
            // ObtenerEmpleado are not caught in this method.
            if (token != "<TOKEN_SERVICIO>")
            {
                return null;
            }

            return Empleado.ObtenerEmpleado(dni, out objEmpleado);
        }

        /// <summary>
        /// Lista de empleados
        /// </summary>
        /// <returns></returns>
        public RespuestaWS Obtener_Empleados(string token)
        {
            RespuestaWS respuesta = null;

            if (token == "<TOKEN_SERVICIO>")
            {
                try
                {
                    respuesta = Empleado.Listar_Empleados();
                }
                catch (Exception ex)
                {
                    respuesta = Errores.Error_Excepcion(ex);
                }
            }

            return respuesta;
        }


        /// <summary>
        /// Lista de novedades
        /// </summary>
        /// <returns></returns>
        public RespuestaWS Obtener_Novedades(string token)
        {
            // When validation succeeds, ObjExtra holds Token JSON, which is deserialized to find
            // the caller.
            RespuestaWS respuesta = Utilidades.ValidacionTokenYPermiso(token, cConst_UserId);

            if (!respuesta.EsError)
            {
                try
                {
                    // The catch also covers failures while deserializing the token.
                    respuesta = Novedad.Listar_Novedad(JsonConvert.DeserializeObject<Token>(respuesta.ExtraRespuesta.ObjExtra.ToString()).UserIdInet);
                }
                catch (Exception ex)
                {
                    respuesta = Errores.Error_Excepcion(ex);
                }
            }

            return respuesta;
        }

        /// <summary>
        /// Obtener novedades de empleado
        /// </summary>
        /// <param name="fechaDesde"></param>
        /// <returns></returns>
        public RespuestaWS Obtener_Novedades_De_Usuario(string token, DateTime fechaDesde = default(DateTime), DateTime fechaHasta = default(DateTime))
        {
            // Leaving either date at default(DateTime) removes that bound, as
            // Listar_Novedades_De_Empleado shows.
            RespuestaWS respuesta = Utilidades.ValidacionTokenYPermiso(token, cConst_UserId);

            if (!respuesta.EsError)
            {
                try
                {
                    // This passes UserIdInet (a string), while the Registrar methods pass
                    // IdUsuario. Token sets both from the same employee id.
                    respuesta = NovedadEmpleado.Listar_Novedades_De_Empleado(JsonConvert.DeserializeObject<Token>(respuesta.ExtraRespuesta.ObjExtra.ToString()).UserIdInet, fechaDesde, fechaHasta);
                }
                catch (Exception ex)
                {
                    respuesta = Errores.Error_Excepcion(ex);
                }
            }

            return respuesta;
        }

        /// <summary>
        /// Registrar una novedad de ingreso
        /// </summary>
        /// <param name="token">Token generado al iniciar sesión con el servicio.</param>
        /// <param name="fecha">fecha en formato {{YYYY-MM-DD}}T{{HH:MM:SS}}z</param>
        /// <returns>RespuestaWS con mensaje en EsError-Mensaje, en caso de que se produzca un error el campo DetalleError.Descripcion contendrá el mensaje de la excepción </returns>
        public RespuestaWS Registrar_Ingreso(string token, string fecha, int IdObjetivo)
        {
            // fecha is not parsed here; it reaches the procedure as received.
            RespuestaWS respuesta = Utilidades.ValidacionTokenYPermiso(token, cConst_UserId);

            if (!respuesta.EsError)
            {
                try
                {
                    // The employee comes from the token, not from a client parameter.
                    respuesta = NovedadEmpleado.Registrar_Novedad(
                                    JsonConvert.DeserializeObject<Token>(respuesta.ExtraRespuesta.ObjExtra.ToString()).IdUsuario
                                    , cConst_Novedad_Ingreso
                                    , fecha
                                    , IdObjetivo);
                }
                catch (Exception ex)
                {
                    respuesta = Errores.Error_Excepcion(ex);
                }
            }

            return respuesta;
        }

        /// <summary>
        /// Registrar una novedad de egreso
        /// </summary>
        /// <param name="token">Token generado al iniciar sesión con el servicio.</param>
        /// <param name="fecha">fecha en formato {{YYYY-MM-DD}}T{{HH:MM:SS}}z</param>
        /// <returns>RespuestaWS con mensaje en EsError-Mensaje, en caso de que se produzca un error el campo DetalleError.Descripcion contendrá el mensaje de la excepción </returns>
        public RespuestaWS Registrar_Egreso(string token, string fecha, int IdObjetivo)
        {
            RespuestaWS respuesta = Utilidades.ValidacionTokenYPermiso(token, cConst_UserId);

            if (!respuesta.EsError)
            {
                try
                {
                    respuesta = NovedadEmpleado.Registrar_Novedad(
                                JsonConvert.DeserializeObject<Token>(respuesta.ExtraRespuesta.ObjExtra.ToString()).IdUsuario
                                , cConst_Novedad_Egreso
                                , fecha
                                , IdObjetivo);
                }
                catch (Exception ex)
                {
                    respuesta = Errores.Error_Excepcion(ex);
                }
            }

            return respuesta;
        }

        /// <summary>
        /// Registrar una novedad de franco
        /// </summary>
        /// <param name="token">Token generado al iniciar sesión con el servicio.</param>
        /// <returns>RespuestaWS con mensaje en EsError-Mensaje, en caso de que se produzca un error el campo DetalleError.Descripcion contendrá el mensaje de la excepción </returns>
        public RespuestaWS Registrar_Franco(string token, string fechadesde, string fechahasta, int IdObjetivo)
        {
            // A day off uses the range overload, with both dates passed through.
            RespuestaWS respuesta = Utilidades.ValidacionTokenYPermiso(token, cConst_UserId);

            if (!respuesta.EsError)
            {
                try
                {
                    respuesta = NovedadEmpleado.Registrar_Novedad(
                                JsonConvert.DeserializeObject<Token>(respuesta.ExtraRespuesta.ObjExtra.ToString()).IdUsuario
                                , cConst_Novedad_Franco
                                , fechadesde
                                , fechahasta
                                , IdObjetivo);
                }
                catch (Exception ex)
                {
                    respuesta = Errores.Error_Excepcion(ex);
                }
            }

            return respuesta;
        }

        /// <summary>
        /// Registrar una novedad con fecha de inicio y de fin
        /// </summary>
        /// <param name="token">Token generado al iniciar sesión con el servicio.</param>
        /// <param name="novedad">novedad</param>
        /// <param name="fecha">fecha en formato {{YYYY-MM-DD}}T{{HH:MM:SS}}z</param>
        /// <returns>RespuestaWS con mensaje en EsError-Mensaje, en caso de que se produzca un error el campo DetalleError.Descripcion contendrá el mensaje de la excepción </returns>
        public RespuestaWS Registrar_Novedad(string token, Novedad novedad, string fecha, string fechahasta, int IdObjetivo)
        {
            // A null novedad throws NullReferenceException inside the try and comes back as an
            // error response.
            RespuestaWS respuesta = Utilidades.ValidacionTokenYPermiso(token, cConst_UserId);

            if (!respuesta.EsError)
            {
                try
                {
                    respuesta = NovedadEmpleado.Registrar_Novedad(
                                JsonConvert.DeserializeObject<Token>(respuesta.ExtraRespuesta.ObjExtra.ToString()).IdUsuario
                                , novedad.IdNovedad
                                , fecha
                                , fechahasta
                                , IdObjetivo);
                }
                catch (Exception ex)
                {
                    respuesta = Errores.Error_Excepcion(ex);
                }
            }

            return respuesta;
        }

        /// <summary>
        /// Registrar una novedad 
        /// </summary>
        /// <param name="token">Token generado al iniciar sesión con el servicio.</param>
        /// <param name="novedad">novedad</param>
        /// <param name="fecha">fecha en formato {{YYYY-MM-DD}}T{{HH:MM:SS}}z</param>
        /// <returns>RespuestaWS con mensaje en EsError-Mensaje, en caso de que se produzca un error el campo DetalleError.Descripcion contendrá el mensaje de la excepción </returns>
        public RespuestaWS Registrar_Novedad(string token, Novedad novedad, string fecha, int IdObjetivo)
        {
            RespuestaWS respuesta = Utilidades.ValidacionTokenYPermiso(token, cConst_UserId);

            if (!respuesta.EsError)
            {
                try
                {
                    respuesta = NovedadEmpleado.Registrar_Novedad(
                                JsonConvert.DeserializeObject<Token>(respuesta.ExtraRespuesta.ObjExtra.ToString()).IdUsuario
                                , novedad.IdNovedad
                                , fecha
                                , IdObjetivo);
                }
                catch (Exception ex)
                {
                    respuesta = Errores.Error_Excepcion(ex);
                }
            }

            return respuesta;
        }
    }

}
