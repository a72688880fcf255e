using System.Runtime.Serialization;

namespace CysaRia
{
    /// <summary>
    /// Mensaje extendido del web service
    /// </summary>
    [DataContract]
    public class CodigoDescripcion
    {
        /// <summary>
        /// Errores fills only Descripcion, so Codigo stays 0 there.
        /// </summary>
        [DataMember]
        public int Codigo { get; set; }
        [DataMember]
        public string Descripcion { get; set; }
    }
}
