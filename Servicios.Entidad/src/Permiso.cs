/*
 * Permission entity with an int key, a Clave and an Activo flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class Permiso
    {
        /// <summary>
        /// [NotMapped], so this flag exists only in memory.
        /// </summary>
        [NotMapped]
        public bool Asignado { get; set; }

        [Key]
        public int PermisoId { get; set; }
        public string Clave { get; set; }
        public bool Activo { get; set; }
    }
}
