/*
 * Data contract for a locality with its id, its description and the Provincia it belongs to.
 */
using System.Runtime.Serialization;
using ITSur.Fw.Datos;

namespace CysaRia
{
    [DataContract]
    public class Localidad
    {
        [DataMember]
        public int IdLocalidad { get; internal set; }
        [DataMember]
        public string Descripcion { get; internal set; }
        [DataMember]
        public Provincia Provincia { get; internal set; }

   }
}
