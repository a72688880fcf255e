/*
 * Response envelope returned by the data methods: EsError flags failure, Mensaje carries text,
 * DetalleError exception detail, and ExtraRespuesta the payload.
 */
using System.Runtime.Serialization;

namespace CysaRia
{
    /// <summary>
    /// Respuesta del web service
    /// </summary>
    [DataContract]
    public class RespuestaWS
    {
        [DataMember]
        public bool EsError { get; set; }
        [DataMember]
        public string Mensaje { get; set; }
        [DataMember]
        public CodigoDescripcion DetalleError { get; set; }
        [DataMember]
        public DatosExtra ExtraRespuesta { get; set; }
    }
}
