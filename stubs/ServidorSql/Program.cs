// ServidorSql: reemplazo mínimo de SQL Server, que no se puede tener aquí. No es SQL Server: habla la parte de TDS
// que usa System.Data.SqlClient de Mono (PRELOGIN sin cifrado, LOGIN7, RPC de procedimientos por nombre, lotes SQL)
// y ejecuta el SQL en SQLite (dialecto de SQLite). Un procedimiento es el cuerpo de un lote
// "CREATE PROCEDURE <nombre> AS <cuerpo>" de los scripts, guardado en la base.
// Uso: ServidorSql <puerto> <archivo de base SQLite> [scripts...]; los scripts se ejecutan solo si la base es nueva.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace ServidorSql
{
    /// <summary>
    /// Un conjunto de resultados: nombres de columna, columnas declaradas BIT y filas.
    /// </summary>
    class Conjunto
    {
        public string[] Nombres;
        public bool[] EsBit;
        public List<object[]> Filas = new List<object[]>();
    }

    static class Program
    {
        static SqliteConnection Base;
        static readonly object Candado = new object();
        static readonly byte[] Intercalacion = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        static void Main(string[] args)
        {
            bool esNueva = !File.Exists(args[1]);
            Base = new SqliteConnection("Data Source=" + args[1]);
            Base.Open();
            if (esNueva)
            {
                Ejecutar("CREATE TABLE ProcedimientoAlmacenado (Nombre TEXT PRIMARY KEY COLLATE NOCASE, Cuerpo TEXT NOT NULL)", null);
                for (int i = 2; i < args.Length; i++)
                {
                    CargarScript(File.ReadAllText(args[i]));
                }
            }

            TcpListener oyente = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            oyente.Start();
            Console.WriteLine("ServidorSql escuchando en 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient cliente = oyente.AcceptTcpClient();
                Task.Run(() => Atender(cliente));
            }
        }

        /// <summary>
        /// Ejecuta un script en lotes separados por líneas GO; los CREATE PROCEDURE se guardan como procedimientos.
        /// </summary>
        static void CargarScript(string script)
        {
            foreach (string lote in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                Match m = Regex.Match(lote, @"^(?:\s*--[^\n]*\n)*\s*CREATE\s+PROC(?:EDURE)?\s+\[?(\w+)\]?\s+AS\s+(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    Ejecutar("INSERT OR REPLACE INTO ProcedimientoAlmacenado (Nombre, Cuerpo) VALUES (@Nombre, @Cuerpo)",
                        new Dictionary<string, object> { { "@Nombre", m.Groups[1].Value }, { "@Cuerpo", m.Groups[2].Value } });
                }
                else if (lote.Trim() != "")
                {
                    Ejecutar(lote, null);
                }
            }
        }

        /// <summary>
        /// Ejecuta el texto en SQLite, con NULL en cada @parámetro que la llamada no envió, y devuelve sus conjuntos de resultados.
        /// </summary>
        static List<Conjunto> Ejecutar(string texto, Dictionary<string, object> parametros)
        {
            List<Conjunto> conjuntos = new List<Conjunto>();
            // Every statement from all connections runs under this one lock on one shared SQLite
            // connection, so requests never run at the same time here, unlike SQL Server, which
            // runs separate sessions concurrently.
            lock (Candado)
            {
                using (SqliteCommand comando = new SqliteCommand(texto, Base))
                {
                    foreach (Match m in Regex.Matches(texto, @"@\w+"))
                    {
                        if (!comando.Parameters.Contains(m.Value))
                        {
                            object valor = null;
                            if (parametros != null)
                            {
                                parametros.TryGetValue(m.Value, out valor);
                            }
                            // A name that appears in the text but was not sent is bound to NULL,
                            // so a call that leaves out a parameter still runs here, where SQL
                            // Server rejects a missing parameter that has no default.
                            comando.Parameters.AddWithValue(m.Value, valor ?? DBNull.Value);
                        }
                    }
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        do
                        {
                            if (lector.FieldCount == 0)
                            {
                                continue;
                            }
                            Conjunto conjunto = new Conjunto { Nombres = new string[lector.FieldCount], EsBit = new bool[lector.FieldCount] };
                            for (int i = 0; i < lector.FieldCount; i++)
                            {
                                conjunto.Nombres[i] = lector.GetName(i);
                            }
                            while (lector.Read())
                            {
                                object[] fila = new object[lector.FieldCount];
                                lector.GetValues(fila);
                                if (conjunto.Filas.Count == 0)
                                {
                                    for (int i = 0; i < lector.FieldCount; i++)
                                    {
                                        conjunto.EsBit[i] = string.Equals(lector.GetDataTypeName(i), "BIT", StringComparison.OrdinalIgnoreCase);
                                    }
                                }
                                conjunto.Filas.Add(fila);
                            }
                            conjuntos.Add(conjunto);
                        }
                        while (lector.NextResult());
                    }
                }
            }
            return conjuntos;
        }

        /// <summary>
        /// Atiende una conexión de SqlClient hasta que se cierra.
        /// </summary>
        static void Atender(TcpClient cliente)
        {
            using (cliente)
            using (NetworkStream flujo = cliente.GetStream())
            {
                try
                {
                    byte tipo;
                    byte[] mensaje;
                    while ((mensaje = LeerMensaje(flujo, out tipo)) != null)
                    {
                        MemoryStream respuesta = new MemoryStream();
                        BinaryWriter escritor = new BinaryWriter(respuesta, Encoding.Unicode);
                        switch (tipo)
                        {
                            case 0x12:
                                EscribirPrelogin(escritor);
                                break;
                            case 0x10:
                                // The LOGIN7 message is never read, so any login and password are
                                // accepted and the reply is always the same, unlike SQL Server,
                                // which authenticates the login.
                                EscribirLogin(escritor);
                                break;
                            case 0x03:
                            case 0x01:
                                EjecutarPedido(escritor, tipo == 0x03, mensaje);
                                break;
                            default:
                                EscribirError(escritor, "Tipo de mensaje TDS no soportado: " + tipo);
                                EscribirFin(escritor, 0xFD, 0x0002, 0, 0);
                                break;
                        }
                        EnviarMensaje(flujo, respuesta.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Lee un mensaje TDS completo (uno o más paquetes); null si la conexión se cerró.
        /// </summary>
        static byte[] LeerMensaje(Stream flujo, out byte tipo)
        {
            MemoryStream mensaje = new MemoryStream();
            byte[] encabezado = new byte[8];
            tipo = 0;
            do
            {
                if (!LeerExacto(flujo, encabezado, 8))
                {
                    return null;
                }
                tipo = encabezado[0];
                byte[] datos = new byte[((encabezado[2] << 8) | encabezado[3]) - 8];
                if (!LeerExacto(flujo, datos, datos.Length))
                {
                    return null;
                }
                mensaje.Write(datos, 0, datos.Length);
            }
            while ((encabezado[1] & 0x01) == 0);
            return mensaje.ToArray();
        }

        static bool LeerExacto(Stream flujo, byte[] destino, int cantidad)
        {
            int leidos = 0;
            while (leidos < cantidad)
            {
                int n = flujo.Read(destino, leidos, cantidad - leidos);
                if (n == 0)
                {
                    return false;
                }
                leidos += n;
            }
            return true;
        }

        /// <summary>
        /// Envía la respuesta (tipo 0x04) en paquetes de hasta 4096 bytes.
        /// </summary>
        static void EnviarMensaje(Stream flujo, byte[] datos)
        {
            int posicion = 0;
            byte numero = 1;
            do
            {
                int largo = Math.Min(4088, datos.Length - posicion);
                bool ultimo = posicion + largo == datos.Length;
                byte[] paquete = new byte[largo + 8];
                paquete[0] = 0x04;
                paquete[1] = (byte)(ultimo ? 0x01 : 0x00);
                paquete[2] = (byte)((largo + 8) >> 8);
                paquete[3] = (byte)(largo + 8);
                paquete[6] = numero++;
                Buffer.BlockCopy(datos, posicion, paquete, 8, largo);
                flujo.Write(paquete, 0, paquete.Length);
                posicion += largo;
            }
            while (posicion < datos.Length);
        }

        /// <summary>
        /// Respuesta al PRELOGIN: versión, cifrado no soportado, instancia y MARS.
        /// </summary>
        static void EscribirPrelogin(BinaryWriter escritor)
        {
            byte[][] opciones = { new byte[] { 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
            int desplazamiento = opciones.Length * 5 + 1;
            for (int i = 0; i < opciones.Length; i++)
            {
                escritor.Write((byte)(i == 3 ? 0x04 : i));
                EscribirBE16(escritor, desplazamiento);
                EscribirBE16(escritor, opciones[i].Length);
                desplazamiento += opciones[i].Length;
            }
            escritor.Write((byte)0xFF);
            foreach (byte[] opcion in opciones)
            {
                escritor.Write(opcion);
            }
        }

        /// <summary>
        /// Respuesta al LOGIN7: base de datos, intercalación, tamaño de paquete, LOGINACK y DONE.
        /// </summary>
        static void EscribirLogin(BinaryWriter escritor)
        {
            EscribirCambioEntorno(escritor, 1, B("Homeland"), B("master"));
            EscribirCambioEntorno(escritor, 7, Concatenar(new byte[] { 5 }, Intercalacion), new byte[] { 0 });
            EscribirCambioEntorno(escritor, 4, B("4096"), B("4096"));
            byte[] programa = B("ServidorSql");
            escritor.Write((byte)0xAD);
            escritor.Write((ushort)(1 + 4 + programa.Length + 4));
            escritor.Write((byte)1);
            escritor.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            escritor.Write(programa);
            escritor.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            EscribirFin(escritor, 0xFD, 0, 0, 0);
        }

        static void EscribirCambioEntorno(BinaryWriter escritor, byte tipo, byte[] nuevo, byte[] anterior)
        {
            escritor.Write((byte)0xE3);
            escritor.Write((ushort)(1 + nuevo.Length + anterior.Length));
            escritor.Write(tipo);
            escritor.Write(nuevo);
            escritor.Write(anterior);
        }

        /// <summary>
        /// Ejecuta un RPC (procedimiento por nombre con sus parámetros) o un lote SQL y escribe sus resultados.
        /// </summary>
        static void EjecutarPedido(BinaryWriter escritor, bool esRpc, byte[] mensaje)
        {
            BinaryReader lector = new BinaryReader(new MemoryStream(mensaje), Encoding.Unicode);
            lector.ReadBytes(lector.ReadInt32() - 4);
            Dictionary<string, object> parametros = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            string texto;
            string nombre = "";
            try
            {
                if (esRpc)
                {
                    int largoNombre = lector.ReadUInt16();
                    if (largoNombre == 0xFFFF)
                    {
                        // A system procedure sent by number instead of by name gets an error here,
                        // while SQL Server runs it.
                        throw new InvalidOperationException("Procedimiento del sistema no soportado: " + lector.ReadUInt16());
                    }
                    nombre = Encoding.Unicode.GetString(lector.ReadBytes(largoNombre * 2));
                    lector.ReadUInt16();
                    while (lector.BaseStream.Position < lector.BaseStream.Length)
                    {
                        string parametro = Encoding.Unicode.GetString(lector.ReadBytes(lector.ReadByte() * 2));
                        // The parameter's status flags are skipped and no RETURNVALUE token is
                        // ever written, so output parameters get nothing back; SQL Server returns
                        // their values after the procedure runs.
                        lector.ReadByte();
                        parametros[parametro] = LeerValor(lector);
                    }
                    List<Conjunto> cuerpo = Ejecutar("SELECT Cuerpo FROM ProcedimientoAlmacenado WHERE Nombre = @Nombre",
                        new Dictionary<string, object> { { "@Nombre", nombre } });
                    if (cuerpo[0].Filas.Count == 0)
                    {
                        throw new InvalidOperationException("No se encontró el procedimiento almacenado '" + nombre + "'.");
                    }
                    texto = (string)cuerpo[0].Filas[0][0];
                }
                else
                {
                    texto = Encoding.Unicode.GetString(lector.ReadBytes(mensaje.Length - (int)lector.BaseStream.Position));
                }
                foreach (Conjunto conjunto in Ejecutar(texto, parametros))
                {
                    EscribirConjunto(escritor, conjunto, esRpc);
                }
            }
            catch (Exception ex) when (ex is SqliteException || ex is InvalidOperationException)
            {
                EscribirError(escritor, ex.Message, nombre);
                EscribirFinal(escritor, esRpc, 0x0002);
                return;
            }
            EscribirFinal(escritor, esRpc, 0);
        }

        static void EscribirFinal(BinaryWriter escritor, bool esRpc, int estado)
        {
            if (esRpc)
            {
                // The return status sent is always 0, whatever the body does, while SQL Server
                // sends the value of the procedure's RETURN statement.
                escritor.Write((byte)0x79);
                escritor.Write(0);
                EscribirFin(escritor, 0xFE, estado, 0x00E0, 0);
            }
            else
            {
                EscribirFin(escritor, 0xFD, estado, 0, 0);
            }
        }

        /// <summary>
        /// Lee el valor de un parámetro según su TYPE_INFO: cadenas y enteros, lo único que envía el servicio.
        /// </summary>
        static object LeerValor(BinaryReader lector)
        {
            byte tipo = lector.ReadByte();
            switch (tipo)
            {
                case 0xE7:
                    int maximo = lector.ReadUInt16();
                    lector.ReadBytes(5);
                    if (maximo != 0xFFFF)
                    {
                        int largo = lector.ReadUInt16();
                        return largo == 0xFFFF ? null : Encoding.Unicode.GetString(lector.ReadBytes(largo));
                    }
                    if (lector.ReadUInt64() == ulong.MaxValue)
                    {
                        return null;
                    }
                    MemoryStream texto = new MemoryStream();
                    int trozo;
                    while ((trozo = lector.ReadInt32()) > 0)
                    {
                        texto.Write(lector.ReadBytes(trozo), 0, trozo);
                    }
                    return Encoding.Unicode.GetString(texto.ToArray());
                case 0x26:
                    lector.ReadByte();
                    byte[] datos = lector.ReadBytes(lector.ReadByte());
                    return datos.Length == 0 ? null : datos.Length == 8 ? BitConverter.ToInt64(datos, 0) : (object)BitConverter.ToInt32(datos, 0);
                default:
                    // Only nvarchar (0xE7) and intn (0x26) parameters are read; any other type
                    // ends the request with an error, where SQL Server accepts every parameter
                    // type.
                    throw new InvalidOperationException("Tipo de parámetro no soportado: 0x" + tipo.ToString("X2"));
            }
        }

        /// <summary>
        /// Escribe un conjunto de resultados: enteros como int (bigint si alguno no entra), BIT como bit,
        /// reales como float y texto como nvarchar.
        /// </summary>
        static void EscribirConjunto(BinaryWriter escritor, Conjunto conjunto, bool esRpc)
        {
            int columnas = conjunto.Nombres.Length;
            char[] tipos = new char[columnas];
            for (int i = 0; i < columnas; i++)
            {
                bool hayValor = false, hayTexto = false, hayReal = false, hayGrande = false;
                foreach (object[] fila in conjunto.Filas)
                {
                    object valor = fila[i];
                    hayValor |= !(valor is DBNull);
                    hayTexto |= !(valor is DBNull || valor is long || valor is double);
                    hayReal |= valor is double;
                    hayGrande |= valor is long && ((long)valor < int.MinValue || (long)valor > int.MaxValue);
                }
                // Apart from BIT, the type of a column comes from the values read and not from a
                // declared type. A column with no rows, or only NULLs, goes out as nvarchar, and a
                // column becomes bigint or float according to its contents, whereas SQL Server
                // reports each column's declared type.
                tipos[i] = conjunto.EsBit[i] ? 'b' : hayTexto || !hayValor ? 's' : hayReal ? 'f' : hayGrande ? 'g' : 'i';
            }

            escritor.Write((byte)0x81);
            escritor.Write((ushort)columnas);
            for (int i = 0; i < columnas; i++)
            {
                escritor.Write(0);
                escritor.Write((ushort)0x0001);
                switch (tipos[i])
                {
                    case 'i': escritor.Write(new byte[] { 0x26, 4 }); break;
                    case 'g': escritor.Write(new byte[] { 0x26, 8 }); break;
                    case 'b': escritor.Write(new byte[] { 0x68, 1 }); break;
                    case 'f': escritor.Write(new byte[] { 0x6D, 8 }); break;
                    default:
                        escritor.Write((byte)0xE7);
                        escritor.Write((ushort)8000);
                        escritor.Write(Intercalacion);
                        break;
                }
                escritor.Write(B(conjunto.Nombres[i]));
            }

            foreach (object[] fila in conjunto.Filas)
            {
                escritor.Write((byte)0xD1);
                for (int i = 0; i < columnas; i++)
                {
                    object valor = fila[i];
                    if (valor is DBNull)
                    {
                        if (tipos[i] == 's')
                        {
                            escritor.Write((ushort)0xFFFF);
                        }
                        else
                        {
                            escritor.Write((byte)0);
                        }
                        continue;
                    }
                    switch (tipos[i])
                    {
                        case 'i': escritor.Write((byte)4); escritor.Write(Convert.ToInt32(valor)); break;
                        case 'g': escritor.Write((byte)8); escritor.Write(Convert.ToInt64(valor)); break;
                        case 'b': escritor.Write((byte)1); escritor.Write((byte)(Convert.ToDouble(valor) != 0 ? 1 : 0)); break;
                        case 'f': escritor.Write((byte)8); escritor.Write(Convert.ToDouble(valor)); break;
                        default:
                            byte[] texto = Encoding.Unicode.GetBytes(Convert.ToString(valor, System.Globalization.CultureInfo.InvariantCulture));
                            escritor.Write((ushort)texto.Length);
                            escritor.Write(texto);
                            break;
                    }
                }
            }
            EscribirFin(escritor, esRpc ? (byte)0xFF : (byte)0xFD, 0x0011, 0x00C1, conjunto.Filas.Count);
        }

        static void EscribirError(BinaryWriter escritor, string mensaje, string procedimiento = "")
        {
            byte[] texto = Encoding.Unicode.GetBytes(mensaje);
            byte[] servidor = B("ServidorSql");
            byte[] proc = B(procedimiento);
            escritor.Write((byte)0xAA);
            escritor.Write((ushort)(4 + 1 + 1 + 2 + texto.Length + servidor.Length + proc.Length + 4));
            escritor.Write(50000);
            escritor.Write((byte)1);
            escritor.Write((byte)16);
            escritor.Write((ushort)mensaje.Length);
            escritor.Write(texto);
            escritor.Write(servidor);
            escritor.Write(proc);
            escritor.Write(1);
        }

        static void EscribirFin(BinaryWriter escritor, byte token, int estado, int comando, long filas)
        {
            escritor.Write(token);
            escritor.Write((ushort)estado);
            escritor.Write((ushort)comando);
            escritor.Write(filas);
        }

        static void EscribirBE16(BinaryWriter escritor, int valor)
        {
            escritor.Write((byte)(valor >> 8));
            escritor.Write((byte)valor);
        }

        /// <summary>
        /// B_VARCHAR: cantidad de caracteres en un byte y el texto en UTF-16.
        /// </summary>
        static byte[] B(string texto)
        {
            return Concatenar(new byte[] { (byte)texto.Length }, Encoding.Unicode.GetBytes(texto));
        }

        static byte[] Concatenar(byte[] a, byte[] b)
        {
            byte[] c = new byte[a.Length + b.Length];
            Buffer.BlockCopy(a, 0, c, 0, a.Length);
            Buffer.BlockCopy(b, 0, c, a.Length, b.Length);
            return c;
        }
    }
}
