using Newtonsoft.Json;
using System;
using System.ServiceModel;

namespace CysaRia
{
    /// <summary>
    /// Operation names and parameter names form the wire contract, so renaming a method or
    /// parameter breaks clients built against the existing contract. C# default values are not
    /// carried into the contract, so clients must send datos, fechaDesde and fechaHasta themselves.
    /// An omitted date arrives as DateTime.MinValue (0001-01-01), and an omitted datos arrives as
    /// null. The expected order is CrearChallengeLogin, then the client's answer to that challenge
    /// (CrearRespuesta computes such a signature from challenge, user and key), then
    /// CrearTokenDesdeChallenge. The token returned there is the first argument of every Obtener_
    /// and Registrar_ operation. The Registrar_ dates travel as strings in the format given in
    /// their comments rather than as DateTime.
    /// </summary>
    [ServiceContract]
    public interface IServicioHomeland
    {

        /// <summary>
        /// Calcula una firma a partir del challenge, el usuario y la clave
        /// </summary>
        /// <param name="challenge"></param>
        /// <param name="usuario"></param>
        /// <param name="clave"></param>
        /// <returns></returns>
        [OperationContract]
        string CrearRespuesta(string challenge, string usuario, string clave);

        /// <summary>
        /// Genera el challenge de inicio de sesión para el usuario indicado.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        RespuestaWS CrearChallengeLogin(string usuario, DatosCelular datos = null);

        /// <summary>
        /// Retorna el token a partir del challenge y la respuesta calculada por el cliente
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        RespuestaWS CrearTokenDesdeChallenge(string challenge, string respuesta, string serialDispositivo);

        /// <summary>
        /// Lista de clientes
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        RespuestaWS Obtener_Clientes(string token);

        /// <summary>
        /// Lista de objetivos
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        RespuestaWS Obtener_Objetivos(string token);

        /// <summary>
        /// Lista de empleados
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        RespuestaWS Obtener_Empleados(string token);

        /// <summary>
        /// Obtiene un empleado
        /// </summary>
        /// <param name="dni"></param>
        /// <returns></returns>
        [OperationContract]
        RespuestaWS Obtener_Empleado(string token, string dni);

        /// <summary>
        /// Lista de novedades
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        RespuestaWS Obtener_Novedades(string token);

        /// <summary>
        /// Lista de novedades del empleado
        /// </summary>
        /// <param name="fechaDesde"></param>
        /// <returns></returns>
        [OperationContract]
        RespuestaWS Obtener_Novedades_De_Usuario(string token, DateTime fechaDesde = new DateTime(), DateTime fechaHasta = new DateTime());

        /// <summary>
        /// Registrar una novedad de ingreso
        /// </summary>
        /// <param name="token">Token generado al iniciar sesión con el servicio.</param>
        /// <param name="fecha">fecha en formato {{YYYY-MM-DD}}T{{HH:MM:SS}}z</param>
        /// <returns>RespuestaWS con mensaje en EsError-Mensaje, en caso de que se produzca un error el campo DetalleError.Descripcion contendrá el mensaje de la excepción </returns>
        [OperationContract]
        RespuestaWS Registrar_Ingreso(string token, string fecha, int IdObjetivo);

        /// <summary>
        /// Registrar una novedad de egreso
        /// </summary>
        /// <param name="token">Token generado al iniciar sesión con el servicio.</param>
        /// <param name="fecha">fecha en formato {{YYYY-MM-DD}}T{{HH:MM:SS}}z</param>
        /// <returns>RespuestaWS con mensaje en EsError-Mensaje, en caso de que se produzca un error el campo DetalleError.Descripcion contendrá el mensaje de la excepción </returns>
        [OperationContract]
        RespuestaWS Registrar_Egreso(string token, string fecha, int IdObjetivo);

        /// <summary>
        /// Registrar una novedad de franco
        /// </summary>
        /// <param name="token">Token generado al iniciar sesión con el servicio.</param>
        /// <returns>RespuestaWS con mensaje en EsError-Mensaje, en caso de que se produzca un error el campo DetalleError.Descripcion contendrá el mensaje de la excepción </returns>
        [OperationContract]
        RespuestaWS Registrar_Franco(string token, string fechadesde, string fechahasta, int IdObjetivo);

        /// <summary>
        /// Registrar una novedad con fecha de inicio y de fin
        /// </summary>
        /// <param name="token">Token generado al iniciar sesión con el servicio.</param>
        /// <param name="novedad">novedad</param>
        /// <param name="fechahasta"></param>
        /// <param name="IdObjetivo"></param>
        /// <returns>RespuestaWS con mensaje en EsError-Mensaje, en caso de que se produzca un error el campo DetalleError.Descripcion contendrá el mensaje de la excepción </returns>
        [OperationContract]
        RespuestaWS Registrar_Novedad(string token, Novedad novedad, string fecha, string fechahasta, int IdObjetivo);

    }
}
