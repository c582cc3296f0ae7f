/*
 * Save payload pairing a Modulo with its screens, given as OpcionMenu items.
 */
using System.Collections.Generic;

namespace Servicios.Entidad
{
    public class SaveModulo
    {
        public Modulo Modulo { get; set; }
        public List<OpcionMenu> Pantallas { get; set; }
    }
}
