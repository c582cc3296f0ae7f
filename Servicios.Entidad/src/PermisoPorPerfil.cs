/*
 * Grants a Perfil a permission on a screen by pointing at a PermisoPorPantalla row, not at Permiso
 * and Pantalla separately.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class PermisoPorPerfil
    {
        [Key]
        public int PermisoPorPerfilId { get; set; }
        public Int16 PerfilId { get; set; }
        public virtual Perfil Perfil { get; set; }
        public int PermisoPorPantallaId { get; set; }
        public virtual PermisoPorPantalla PermisoPorPantalla { get; set; }
    }
}
