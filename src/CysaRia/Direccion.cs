/*
 * Data contract for an address: street, number, reference text and a nested Localidad, which
 * itself nests a Provincia.
 */
using System.Runtime.Serialization;
using ITSur.Fw.Datos;

namespace CysaRia
{
    [DataContract]
    public class Direccion
    {
        [DataMember]
        public int IdDireccion { get; internal set; }
        [DataMember]
        public string Calle { get; internal set; }
        [DataMember]
        public int Altura { get; internal set; }
        [DataMember]
        public string Referencia { get; internal set; }
        [DataMember]
        public Localidad Localidad { get; internal set; }


    }
}
