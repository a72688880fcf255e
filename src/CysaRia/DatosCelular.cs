/*
 * Empty class with only a parameterless constructor and no members.
 */
using ITSur.Fw.Datos;
using Newtonsoft.Json;

namespace CysaRia
{
    public class DatosCelular
    {
        public DatosCelular() { }
    }
}
