/*
 * Category entity with an int key, a required Nombre and a required Estatus flag. [Required] on
 * the non-nullable bool can never fail, since the bool always has a value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class Categoria
    {
        
        #region Propiedades
        
        [Key]
        [Required]
        public int CategoriaId { get; set; }
        
        [Required]
        public string Nombre { get; set; }
        
        [Required]
        public bool Estatus { get; set; }

        #endregion
    }
}
