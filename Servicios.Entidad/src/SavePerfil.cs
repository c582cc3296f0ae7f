/*
 * Save payload with a Perfil plus lists of assigned user ids and permission ids.
 */
using System.Collections.Generic;

namespace Servicios.Entidad
{
    public class SavePerfil
    {
        public Perfil Perfil { get; set; }
        public List<int> UsuariosAsignados { get; set; }
        public List<int> PermisosAsignados { get; set; }
    }
}
