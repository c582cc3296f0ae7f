/*
 * Links a Permiso to a Pantalla. PermisoPorPerfil grants these screen permissions to profiles by
 * this row's id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class PermisoPorPantalla
    {
        [Key]
        public int PermisoPorPantallaId { get; set; }
        public int PermisoId { get; set; }
        public virtual Permiso Permiso { get; set; }
        public Int16 PantallaId { get; set; }
        public virtual Pantalla Pantalla { get; set; }

    }
}
