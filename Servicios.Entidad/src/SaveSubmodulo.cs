/*
 * Save payload pairing a Submodulo with its screens, given as OpcionMenu items.
 */
using System.Collections.Generic;

namespace Servicios.Entidad
{
    public class SaveSubmodulo
    {
        public Submodulo Submodulo { get; set; }
        public List<OpcionMenu> Pantallas { get; set; }
    }
}
