/*
 * Data contract for a province with only an id and a description.
 */
using System.Runtime.Serialization;
using ITSur.Fw.Datos;

namespace CysaRia
{
    [DataContract]
    public class Provincia
    {
        [DataMember]
        public int IdProvincia { get; internal set; }
        [DataMember]
        public string Descripcion { get; internal set; }
    }
}
