/*
 * Performs challenge-response login and token checks without keeping state in memory.
 * CrearChallenge looks up the employee and puts the identification, caller address and a
 * five-minute UTC expiry into an encrypted JSON string. TokenDesdeChallengeYRespuesta decrypts
 * that string, checks it, and recomputes an MD5 response from the stored password. On a match it
 * opens a Sesion and returns the encrypted token JSON. On later calls, TokenDesdeString decrypts
 * that token, loads the session and refreshes it. It returns the token as Newtonsoft JSON in
 * ObjExtra.
 */
using System;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web.Script;
using System.Web.Script.Serialization;

using Newtonsoft.Json;

namespace CysaRia
{
    public class Token
    {
        /// <summary>
        /// Token lifetime in minutes, counted from the session's start time. 99999 minutes is about
        /// 69 days.
        /// </summary>
        static readonly int MINUTOS_VENCIMIENTO_TOKEN = 99999;
        /// <summary>
        /// A challenge stops being accepted five minutes after it was created.
        /// </summary>
        static readonly int MINUTOS_VENCIMIENTO_CHALLENGE = 5;

        /// <summary>
        /// Travels only inside the encrypted challenge string, so the server needs nothing stored
        /// to check it later.
        /// </summary>
        private class Challenge
        {
            public string UIdentificacion { get; set; }
            public DateTime Vencimiento { get; set; }
            public string Remoto { get; set; }
            public string UserIdInet { get; set; }
            public int IdUsuario { get; set; }
        }

        public string UIdentificacion { get; set; }
        public DateTime Vencimiento { get; set; }
        public string Remoto { get; set; }
        
        /// <summary>
        /// No se serializa, solo para asegurarme que se chequea en memoria.
        /// </summary>
        private string TokenCalculado { get; set; }
        public string UserIdInet { get; set; }
        public int IdUsuario { get; set; }
        /// <summary>
        /// Database session id kept as text; TokenDesdeString parses it back with int.Parse.
        /// </summary>
        public string sesionID { get; set; }

        public static RespuestaWS CrearChallenge(string uIdentificacion, DatosCelular datosCel)
        {

            try
            {
                // Splits an identification such as "DNI/123" on '/'. A value without '/' has no
                // element [1], so the lookup below throws and the catch returns error code 1.
                string[] tokenIdentificacion = uIdentificacion.Split('/');

                Challenge _Challenge = new Challenge();

                // Reads the caller's address from the current WCF operation context, so this only
                // works inside a service call.
                _Challenge.Remoto = ((RemoteEndpointMessageProperty)OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name]).Address;
                _Challenge.UIdentificacion = uIdentificacion;
                _Challenge.Vencimiento = DateTime.UtcNow.AddMinutes(MINUTOS_VENCIMIENTO_CHALLENGE);

                Empleado objEmpleado;

                // The part after the first '/' is the key used to find the employee.
                RespuestaWS objRespuesta = Empleado.ObtenerEmpleado(tokenIdentificacion[1], out objEmpleado);


                if (objRespuesta.EsError)
                {
                    return objRespuesta;
                }

                _Challenge.UserIdInet = objEmpleado.UserIdInet;
                _Challenge.IdUsuario = objEmpleado.IdEmpleado;

                JavaScriptSerializer oSerializer = new JavaScriptSerializer();
                string cadenaJSON = oSerializer.Serialize(_Challenge);

                return new RespuestaWS
                {
                    EsError = false,
                    ExtraRespuesta = new DatosExtra { StrExtra = Encriptacion.Encriptar(cadenaJSON) }
                };
            }
            catch (Exception x)
            {
                Utilidades.RegistrarError(x, datosCel);
                return new RespuestaWS
                {
                    EsError = true,
                    Mensaje = "Surgió un error al intentar buscar el usuario.",
                    DetalleError = new CodigoDescripcion { Codigo = 1, Descripcion = x.Message }
                };
            }
        }

        /// <summary>
        /// Returns the lowercase hex MD5 of "challenge||usuario||clave", always 32 characters. For
        /// challenge "X", usuario "DNI/123" and clave "k", the hashed text is "X||DNI/123||k".
        /// </summary>
        private static string AplicarAlgoritmo(string challenge, string usuario, string clave)
        {
            string data = string.Format("{0}||{1}||{2}", challenge, usuario, clave);
            byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(data));
            System.Text.StringBuilder hashString = new System.Text.StringBuilder();
            foreach (byte c in hash)
            {
                hashString.Append(c.ToString("x2"));
            }
            return hashString.ToString();
        }

        public static RespuestaWS TokenDesdeChallengeYRespuesta(string challenge, string respuesta, string serialDispositivo, string userId)
        {

            try
            {
                string cadenaToken = Encriptacion.Desencriptar(challenge);
                JavaScriptSerializer oSerializer = new JavaScriptSerializer();

                Challenge _Challenge = oSerializer.Deserialize<Challenge>(cadenaToken);

                string[] tokenIdentificacion = _Challenge.UIdentificacion.Split('/');

                // Rejects the login if the identification has no '/', its prefix is not exactly
                // "DNI", the challenge has expired in UTC terms, or the call comes from another
                // address than the challenge request.
                if (tokenIdentificacion.Length < 2 || tokenIdentificacion[0] != "DNI"
                    || _Challenge.Vencimiento < DateTime.UtcNow
                    || _Challenge.Remoto != ((RemoteEndpointMessageProperty)OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name]).Address)
                {
                    return new RespuestaWS
                    {
                        EsError = true,
                        Mensaje = "Credenciales incorrectas."
                    };
                }

                Empleado objEmpleado = null;

                RespuestaWS objRespuesta = Empleado.ObtenerEmpleado(tokenIdentificacion[1], out objEmpleado);

                if (objRespuesta.EsError)
                {
                    return objRespuesta;
                }


                // The employee's IdEmpleado, not its UserIdInet, becomes the user id for the
                // session and for both user fields of the token.
                int userIdInet = objEmpleado.IdEmpleado;

                // The hash covers the encrypted challenge exactly as the client received it.
                // CrearRespuesta in the service puts the MD5 hex of the plain password in the
                // third field, so the two agree only when GetContrasenia returns that same hex
                // string.
                string respuestaCalculada = AplicarAlgoritmo(challenge, _Challenge.UIdentificacion, objEmpleado.GetContrasenia());

                // Both sides are trimmed, so surrounding whitespace in the client's answer does
                // not cause a mismatch.
                if (respuesta.Trim() != respuestaCalculada.Trim())
                {
                    return new RespuestaWS
                    {
                        EsError = true,
                        Mensaje = "El usuario o contraseña no es correcto."
                    };
                }

                Token tokenRespuesta = new Token();
                tokenRespuesta.UIdentificacion = _Challenge.UIdentificacion;

                Sesion ultimaSesion = new Sesion();
                ultimaSesion.ultimaSesionUsuario(userIdInet, userId);

                Sesion nuevaSesion = new Sesion();
                // If the insert fails, agregar rethrows, and the catch below returns error code 3.
                nuevaSesion.agregar(userIdInet, serialDispositivo, userId);

                /**
                 * Tomo la fecha de la sesión para setear el vencimiento.
                 */
                tokenRespuesta.Vencimiento = nuevaSesion.FechaHoraInicio.AddMinutes(MINUTOS_VENCIMIENTO_TOKEN);

                tokenRespuesta.Remoto = _Challenge.Remoto;
                tokenRespuesta.UserIdInet = userIdInet.ToString();
                tokenRespuesta.IdUsuario = userIdInet;
                tokenRespuesta.sesionID = nuevaSesion.idSesion.ToString();

                // JavaScriptSerializer writes only public properties, so TokenCalculado is never
                // part of the encrypted text.
                string cadenaJSON = oSerializer.Serialize(tokenRespuesta);
                
                tokenRespuesta.TokenCalculado = Encriptacion.Encriptar(cadenaJSON);
                

                // ObjExtra holds the token as Newtonsoft JSON, which the service deserializes
                // again. StrExtra holds the encrypted string the client must send back.
                return new RespuestaWS
                {
                    EsError = false,
                    Mensaje = "",
                    ExtraRespuesta = new DatosExtra { ObjExtra = JsonConvert.SerializeObject(tokenRespuesta), StrExtra = tokenRespuesta.TokenCalculado }
                };
            }
            catch (Exception x)
            {
                Utilidades.RegistrarError(x);
                return new RespuestaWS
                {
                    EsError = true,
                    Mensaje = "El usuario o contraseña no es correcto.",
                    DetalleError = new CodigoDescripcion { Codigo = 3, Descripcion = x.Message }
                };
            }
        }

        /// <summary>
        /// Decrypts the client's token and restores TokenCalculado from the string it came from. It
        /// then loads the session and refreshes its last activity.
        /// </summary>
        public static RespuestaWS TokenDesdeString(string cadena, string userId)
        {
            try
            {
                string cadenaToken = Encriptacion.Desencriptar(cadena);

                JavaScriptSerializer oSerializer = new JavaScriptSerializer();
                Token objToken = oSerializer.Deserialize<Token>(cadenaToken);

                objToken.TokenCalculado = cadena;

                Sesion sesion = new Sesion();
                // A non-numeric sesionID makes int.Parse throw FormatException, which becomes the
                // "token inválido" reply.
                sesion.cargar(objToken.IdUsuario, int.Parse(objToken.sesionID), userId);
                // Uses the id that cargar loaded. If cargar failed silently, this is 0.
                sesion.actualizar(sesion.idSesion, objToken.IdUsuario, userId);

                return new RespuestaWS
                {
                    EsError = false,
                    Mensaje = "",
                    ExtraRespuesta = new DatosExtra { ObjExtra = JsonConvert.SerializeObject(objToken) }
                };
            }
            catch (FormatException)
            {
                return new RespuestaWS
                {
                    EsError = true,
                    Mensaje = "El token es inválido."
                };
            }
            catch (Exception x)
            {
                // Any other failure is logged and reported with the five-minute-inactivity message
                // and code 1.
                Utilidades.RegistrarError(x);
                return new RespuestaWS
                {
                    EsError = true,
                    Mensaje = "No se registró actividad durante 5 minutos. Tendrás que volver a iniciar sesión.",
                    DetalleError = new CodigoDescripcion { Codigo = 1, Descripcion = x.Message }
                };
            }
        }

        /// <summary>
        /// Returns the encrypted token string. It is set only on instances built by
        /// TokenDesdeChallengeYRespuesta or TokenDesdeString; otherwise it is null.
        /// </summary>
        public RespuestaWS TokenAString()
        {
            return new RespuestaWS
            {
                EsError = false,
                ExtraRespuesta = new DatosExtra { StrExtra = this.TokenCalculado }
            };
        }
    }
}
