/*
 * Tests the service's listing queries and the ConexionDatos data layer against the database the
 * shared fixture seeds. Each listing test calls the fixture's SOAP channel with the service token.
 * ServicioFixture.Lista fails the test if the response is an error, then parses ObjExtra as a JSON
 * array. The test checks counts and field values against the seed data. The last test drives
 * ConexionDatos directly: it connects, reads, connects again for a stored procedure, then
 * disconnects.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using CysaRia;
using ITSur.Fw.Datos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ServicioHomeland.Tests
{
    /// <summary>
    /// Every class in the "Servicio" collection shares one ServicioFixture, so one service and one
    /// database, and xUnit runs them one after another rather than in parallel.
    /// </summary>
    [Collection("Servicio")]
    public class PruebasConsultas
    {
        /// <summary>
        /// The token the listing operations accept; any other string makes them return null, as the
        /// test on wrong tokens checks.
        /// </summary>
        private const string TokenServicio = "<TOKEN_SERVICIO>";
        private readonly IServicioHomeland servicio;

        public PruebasConsultas(ServicioFixture fixture)
        {
            servicio = fixture.Servicio;
        }

        /// <summary>
        /// The expected hash is fixed, so any change to the concatenation order, the separators or
        /// the inner MD5 of the password makes this fail.
        /// </summary>
        [Fact]
        public void CrearRespuesta_EsElMd5DelChallengeUsuarioYMd5DeLaClave()
        {
            // md5("reto||DNI/30111222||" + md5("clave1")), calculado con md5sum
            Assert.Equal("26a25c88a1e68d0fab87c0aacffffe6b", servicio.CrearRespuesta("reto", "DNI/30111222", "clave1"));
        }

        [Fact]
        public void Obtener_Clientes_DevuelveLosClientesConSuCuit()
        {
            // The indexes below depend on the order the service returns: the client with IdCliente
            // 1 is expected second, after "Consorcio Norte".
            JArray clientes = ServicioFixture.Lista(servicio.Obtener_Clientes(TokenServicio));

            Assert.Equal(2, clientes.Count);
            Assert.Equal("Consorcio Norte", (string)clientes[0]["RazonSocial"]);
            // StrCuit comes back formatted with dashes, and FechaBaja as a date-only string.
            Assert.Equal("00-00000000-0", (string)clientes[0]["StrCuit"]);
            Assert.Equal("2025-06-30", (string)clientes[0]["FechaBaja"]);
            Assert.Equal(1, (int)clientes[1]["IdCliente"]);
            Assert.Equal("20-12345678-9", (string)clientes[1]["StrCuit"]);
        }

        [Fact]
        public void Obtener_Objetivos_DevuelveLosObjetivos()
        {
            JArray objetivos = ServicioFixture.Lista(servicio.Obtener_Objetivos(TokenServicio));

            Assert.Equal(2, objetivos.Count);
            Assert.Equal("Edificio Centro", (string)objetivos[0]["Descripcion"]);
            Assert.Equal(2, (int)objetivos[0]["IdCliente"]);
            Assert.Equal("10", (string)objetivos[1]["DireccionFormat"]);
        }

        [Fact]
        public void Obtener_Empleados_DevuelveLosEmpleados()
        {
            JArray empleados = ServicioFixture.Lista(servicio.Obtener_Empleados(TokenServicio));

            Assert.Equal(2, empleados.Count);
            Assert.Equal("Gómez", (string)empleados[0]["Apellido"]);
            Assert.Equal(30111222L, (long)empleados[0]["NroDocumento"]);
            Assert.Equal("L-002", (string)empleados[1]["LegajoRRHH"]);
            // The JToken indexer gives C# null only for a missing property; a JSON null would be a
            // non-null JValue, so the password field must be absent from the JSON entirely.
            Assert.Null(empleados[0]["ContraseniaEncriptada"]);
        }

        [Fact]
        public void Obtener_Empleado_DevuelveElEmpleadoDelDocumento()
        {
            RespuestaWS respuesta = servicio.Obtener_Empleado(TokenServicio, "30333444");

            Assert.False(respuesta.EsError, respuesta.Mensaje);
            // StrExtra echoes the requested document, and ObjExtra carries the employee as a JSON
            // object string.
            Assert.Equal("30333444", respuesta.ExtraRespuesta.StrExtra);
            JObject empleado = JObject.Parse((string)respuesta.ExtraRespuesta.ObjExtra);
            Assert.Equal(2, (int)empleado["IdEmpleado"]);
            Assert.Equal("20-30333444-1", (string)empleado["Cuil"]);
            Assert.Null(empleado["ContraseniaEncriptada"]);
        }

        [Fact]
        public void Listados_ConTokenDeServicioEquivocado_NoRespondenNada()
        {
            // With a wrong token each operation returns null rather than a RespuestaWS flagged as
            // an error.
            Assert.Null(servicio.Obtener_Clientes("otro"));
            Assert.Null(servicio.Obtener_Objetivos("otro"));
            Assert.Null(servicio.Obtener_Empleados("otro"));
            Assert.Null(servicio.Obtener_Empleado("otro", "30333444"));
        }

        [Fact]
        public void ConexionDatos_LectorAbiertoYParametrosDeSalidaConValoresVacios()
        {
            ConexionDatos conexion = new ConexionDatos();
            conexion.ConectarBD();
            // EjecutarSpLectura takes plain SELECT text here; the using block disposes the reader
            // before the next command.
            using (SqlDataReader lector = conexion.EjecutarSpLectura("SELECT Descripcion FROM Novedad ORDER BY IdNovedad"))
            {
                Assert.True(lector.Read());
                Assert.Equal("Ingreso", lector.GetString(0));
            }

            // ConectarBD is called again before the stored procedure rather than reusing the
            // earlier connection.
            conexion.ConectarBD();
            ColeccionParametros parametros = new ColeccionParametros { { "UserId", "pruebas" }, { "Vacio", "" } };
            // The output parameter has no ValorParametro set, and "Vacio" passes an empty string,
            // which covers the empty-value case named in the test.
            ColeccionParametrosSalida salida = new ColeccionParametrosSalida { new ItemParametroSalida { NombreParametro = "Salida", TipoDatoSql = (int)SqlDbType.Int, Longitud = 4 } };
            // Three rows match the three novelty types in the seed data (Ingreso, Egreso, Franco).
            Assert.Equal(3, conexion.EjecutaSp("sp_Hl_Novedad_Listar", parametros, salida).Tables[0].Rows.Count);
            conexion.DesconectarDB();
        }
    }
}
