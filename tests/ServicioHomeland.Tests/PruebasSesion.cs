/*
 * Tests the phone login flow and what a session token enables. IniciarSesion asks
 * CrearChallengeLogin for a challenge on "DNI/" plus the document. It answers that challenge with
 * CrearRespuesta and exchanges both, with a device serial, for a token in StrExtra. The token
 * decrypts to JSON holding sesionID, which the tests use to load the Sesion record and check its
 * activity time. The other tests register and list novelties for two seeded employees. Because the
 * database is shared across the collection, each list assertion assumes no other test successfully
 * registers novelties for the same user.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CysaRia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ServicioHomeland.Tests
{
    [Collection("Servicio")]
    public class PruebasSesion
    {
        private readonly IServicioHomeland servicio;

        public PruebasSesion(ServicioFixture fixture)
        {
            servicio = fixture.Servicio;
        }

        /// <summary>
        /// Inicio de sesión del celular: challenge, respuesta calculada con la clave y token.
        /// </summary>
        private RespuestaWS IniciarSesion(string documento, string clave)
        {
            // The login name needs the "DNI/" prefix; without it the service reports a search
            // error, as IniciarSesion_Errores shows.
            RespuestaWS challenge = servicio.CrearChallengeLogin("DNI/" + documento, null);
            // Appends the error detail to the assertion message so a failed login shows why.
            Assert.False(challenge.EsError, challenge.Mensaje + challenge.DetalleError?.Descripcion);
            string reto = challenge.ExtraRespuesta.StrExtra;
            // The serial is "serie-" plus the document, which the session test later reads back
            // from the stored Sesion.
            return servicio.CrearTokenDesdeChallenge(reto, servicio.CrearRespuesta(reto, "DNI/" + documento, clave), "serie-" + documento);
        }

        private string Token(string documento, string clave)
        {
            RespuestaWS respuesta = IniciarSesion(documento, clave);
            Assert.False(respuesta.EsError, respuesta.Mensaje + respuesta.DetalleError?.Descripcion);
            return respuesta.ExtraRespuesta.StrExtra;
        }

        [Fact]
        public void IniciarSesion_ConLaRespuestaDeCrearRespuesta_DaUnToken()
        {
            Assert.False(string.IsNullOrEmpty(Token("30111222", "clave1")));
        }

        [Fact]
        public void IniciarSesion_Errores()
        {
            // A wrong password, an unknown document and a document without the "DNI/" prefix each
            // give their own message.
            Assert.Equal("El usuario o contraseña no es correcto.", IniciarSesion("30111222", "otra").Mensaje);
            Assert.Equal("No existe el usuario informado", servicio.CrearChallengeLogin("DNI/99999999", null).Mensaje);
            Assert.Equal("Surgió un error al intentar buscar el usuario.", servicio.CrearChallengeLogin("30111222", null).Mensaje);
            Assert.Equal("El token es inválido.", servicio.Obtener_Novedades("no-es-un-token").Mensaje);

            // Un challenge vencido, o pedido desde otra dirección, no da token aunque la respuesta sea correcta.
            string datos = Encriptacion.Desencriptar(servicio.CrearChallengeLogin("DNI/30111222", null).ExtraRespuesta.StrExtra);
            // The decrypted challenge carries a JSON Date(milliseconds) timestamp and the client's
            // loopback address. Setting the timestamp to zero makes the challenge expired, and
            // swapping the address makes it look requested from another client.
            foreach (string otro in new[] { Regex.Replace(datos, @"Date\(-?\d+\)", "Date(0)"), datos.Replace("127.0.0.1", "10.0.0.1") })
            {
                // Re-encrypting keeps the challenge readable by the service, and the response
                // below uses the right password, so only the altered data causes the rejection.
                string reto = Encriptacion.Encriptar(otro);
                Assert.Equal("Credenciales incorrectas.", servicio.CrearTokenDesdeChallenge(reto, servicio.CrearRespuesta(reto, "DNI/30111222", "clave1"), "serie").Mensaje);
            }
        }

        [Fact]
        public void IniciarSesion_SinPoderAgregarLaSesion_NoDaToken()
        {
            // Opens its own connection to the fixture's database through the same connection
            // string the service reads.
            using (SqlConnection conexion = new SqlConnection(ConfigurationManager.ConnectionStrings["cadenaDeConexion"].ConnectionString))
            {
                conexion.Open();
                // Renaming Sesion makes adding the session fail after the credentials have already
                // been checked.
                new SqlCommand("ALTER TABLE Sesion RENAME TO SesionAparte", conexion).ExecuteNonQuery();
                try
                {
                    RespuestaWS respuesta = IniciarSesion("30111222", "clave1");
                    Assert.True(respuesta.EsError);
                    // The service reports this failure with detail code 3, not with a token.
                    Assert.Equal(3, respuesta.DetalleError.Codigo);
                }
                finally
                {
                    // Runs even if the assertions fail, so the later tests in the shared database
                    // still find the Sesion table.
                    new SqlCommand("ALTER TABLE SesionAparte RENAME TO Sesion", conexion).ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void Token_LlevaLaSesionAbiertaYCadaOperacionMarcaSuActividad()
        {
            string token = Token("30111222", "clave1");
            // The token is an encrypted JSON object whose sesionID identifies the row created at
            // login.
            int idSesion = (int)JObject.Parse(Encriptacion.Desencriptar(token))["sesionID"];

            Sesion antes = new Sesion();
            antes.cargar(1, idSesion, "pruebas");
            Assert.Equal(idSesion, antes.idSesion);
            // The session must be active and must keep the serial sent at login.
            Assert.True(antes.Activa);
            Assert.Equal("serie-30111222", antes.serialDispositivoSesion);

            // Waits over a second so the later activity time is strictly greater even if the
            // stored time keeps only whole seconds.
            Thread.Sleep(1100);
            Assert.False(servicio.Obtener_Novedades(token).EsError);
            Sesion despues = new Sesion();
            despues.cargar(1, idSesion, "pruebas");
            Assert.True(despues.FechaHoraUltimaActividad > antes.FechaHoraUltimaActividad);
        }

        [Fact]
        public void Obtener_Novedades_DevuelveLosTiposDeNovedad()
        {
            JArray novedades = ServicioFixture.Lista(servicio.Obtener_Novedades(Token("30111222", "clave1")));

            // The novelty types come back in seed order, compared element by element.
            Assert.Equal(new[] { "Ingreso", "Egreso", "Franco" }, novedades.Select(n => (string)n["Descripcion"]));
        }

        [Fact]
        public void Registrar_IngresoYEgreso_SeListanConYSinFechas()
        {
            string token = Token("30111222", "clave1");

            // The last argument is the objective id; 999 is rejected as a nonexistent objective
            // further down.
            Assert.False(servicio.Registrar_Ingreso(token, "2026-03-02T08:00:00", 1).EsError);
            Assert.False(servicio.Registrar_Egreso(token, "2026-03-03T16:00:00", 1).EsError);

            // Default DateTime bounds return all of the user's novelties; here both registered
            // ones come back in registration order.
            JArray todas = ServicioFixture.Lista(servicio.Obtener_Novedades_De_Usuario(token, new DateTime(), new DateTime()));
            Assert.Equal(new[] { "Ingreso", "Egreso" }, todas.Select(n => (string)n["Novedad"]["Descripcion"]));
            Assert.Equal(new DateTime(2026, 3, 2, 8, 0, 0), (DateTime)todas[0]["FechaNovedad"]);

            // Equal from and to dates restrict the result to that day, so only the Egreso is left.
            JArray delDia = ServicioFixture.Lista(servicio.Obtener_Novedades_De_Usuario(token, new DateTime(2026, 3, 3), new DateTime(2026, 3, 3)));
            Assert.Equal("Egreso", (string)delDia.Single()["Novedad"]["Descripcion"]);
        }

        [Fact]
        public void Registrar_FrancoYNovedad_ConFechaHasta()
        {
            string token = Token("30333444", "clave2");
            // Takes the first novelty type from the catalogue, Ingreso, to pass as the type for
            // Registrar_Novedad.
            Novedad ingreso = JsonConvert.DeserializeObject<Novedad[]>((string)servicio.Obtener_Novedades(token).ExtraRespuesta.ObjExtra)[0];

            RespuestaWS franco = servicio.Registrar_Franco(token, "2026-04-01", "2026-04-03", 2);
            Assert.False(franco.EsError, franco.Mensaje);
            // A successful Franco returns a positive LngExtra.
            Assert.True(franco.ExtraRespuesta.LngExtra > 0);
            Assert.False(servicio.Registrar_Novedad(token, ingreso, "2026-04-05T08:00:00", "2026-04-05T12:00:00", 2).EsError);

            JArray novedades = ServicioFixture.Lista(servicio.Obtener_Novedades_De_Usuario(token, new DateTime(), new DateTime()));
            // The Franco is listed with IdNovedad 3, and the generic novelty built from Ingreso is
            // listed with IdNovedad 1.
            Assert.Equal(new[] { 3, 1 }, novedades.Select(n => (int)n["Novedad"]["IdNovedad"]));
        }

        [Fact]
        public void Registrar_ConDatosQueLaBaseRechaza_DevuelveElError()
        {
            string token = Token("30111222", "clave1");

            RespuestaWS objetivoInexistente = servicio.Registrar_Ingreso(token, "2026-05-01T08:00:00", 999);
            Assert.True(objetivoInexistente.EsError);
            Assert.Equal("No existe el objetivo informado.", objetivoInexistente.Mensaje);

            RespuestaWS fechaInvalida = servicio.Registrar_Ingreso(token, "mañana", 1);
            Assert.True(fechaInvalida.EsError);
            // An unparseable date is reported with the generic creation-failure message, not a
            // date-specific one.
            Assert.Equal("No se pudo crear la novedades.", fechaInvalida.Mensaje);
        }
    }
}
