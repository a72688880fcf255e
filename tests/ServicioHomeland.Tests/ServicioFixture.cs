/*
 * Builds the environment shared by the "Servicio" test collection. The repository root is found by
 * walking up to db/Homeland.sql. ServidorSql is then started on the port from the connection
 * string, over a fresh temporary database loaded from the schema and data scripts. The fixture
 * waits for its first output line before continuing. Next it hosts ServicioHomeland in a
 * ServiceHost on a free loopback port with BasicHttpBinding and opens a SOAP channel to it.
 * Dispose tears these down in reverse order and deletes the database file.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using CysaRia;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ServicioHomeland.Tests
{
    /// <summary>
    /// Arranca ServidorSql sobre una base nueva (db/Homeland.sql y datos.sql) y el servicio en un ServiceHost,
    /// y lo llama por SOAP como la aplicación del celular.
    /// </summary>
    public class ServicioFixture : IDisposable
    {
        public IServicioHomeland Servicio { get; private set; }

        /// <summary>
        /// A new GUID per fixture keeps each run's database file separate in the temp directory.
        /// </summary>
        private readonly string baseDatos = Path.Combine(Path.GetTempPath(), "homeland-pruebas-" + Guid.NewGuid() + ".db");
        private readonly Process servidorSql;
        private readonly ServiceHost host;
        private readonly ChannelFactory<IServicioHomeland> fabrica;

        public ServicioFixture()
        {
            string raiz = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(raiz, "db", "Homeland.sql")))
            {
                // Trimming the trailing slash makes GetDirectoryName drop the last folder instead
                // of only the slash.
                raiz = Path.GetDirectoryName(raiz.TrimEnd('/'));
            }
            // DataSource is "host,port", so the part after the comma is the port; a data source
            // without a comma makes this index throw.
            string puertoSql = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["cadenaDeConexion"].ConnectionString).DataSource.Split(',')[1];
            servidorSql = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1} \"{2}\" \"{3}\" \"{4}\"",
                Path.Combine(raiz, "stubs", "ServidorSql", "bin", "ServidorSql.dll"), puertoSql, baseDatos,
                Path.Combine(raiz, "db", "Homeland.sql"), Path.Combine(raiz, "tests", "ServicioHomeland.Tests", "datos.sql")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the server writes its first line, which serves as the signal that it is
            // ready for connections.
            servidorSql.StandardOutput.ReadLine();

            // Binding port 0 lets the system pick a free port; the listener is stopped right away
            // so the service host can take that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Uri direccion = new Uri("http://127.0.0.1:" + ((IPEndPoint)libre.LocalEndpoint).Port + "/ServicioHomeland.svc");
            libre.Stop();

            host = new ServiceHost(typeof(CysaRia.ServicioHomeland), direccion);
            host.AddServiceEndpoint(typeof(IServicioHomeland), new BasicHttpBinding(), "");
            host.Open();
            fabrica = new ChannelFactory<IServicioHomeland>(new BasicHttpBinding(), new EndpointAddress(direccion));
            Servicio = fabrica.CreateChannel();
        }

        /// <summary>
        /// La lista en JSON de una respuesta sin error.
        /// </summary>
        public static JArray Lista(RespuestaWS respuesta)
        {
            Assert.False(respuesta.EsError, respuesta.Mensaje);
            return JArray.Parse((string)respuesta.ExtraRespuesta.ObjExtra);
        }

        public void Dispose()
        {
            // Closes the client and host first, then kills the server and waits for it to exit so
            // the database file can be deleted.
            fabrica.Close();
            host.Close();
            servidorSql.Kill();
            servidorSql.WaitForExit();
            File.Delete(baseDatos);
        }
    }

    /// <summary>
    /// Ties the "Servicio" collection name to ServicioFixture, so xUnit creates one instance for
    /// all classes in the collection and disposes it after the last one.
    /// </summary>
    [CollectionDefinition("Servicio")]
    public class ColeccionServicio : ICollectionFixture<ServicioFixture>
    {
    }
}
