/*
 * Configuration parameter tied to a Plataforma and a TipoDato. Its Valor is always stored as a
 * string, whatever the data type.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class Parametro
    {
        #region Propiedades
        [Key]
        public int ParametroId { get; set; }
        public Int16 PlataformaId { get; set; }
        /// <summary>
        /// [ForeignKey] names the Int16 property holding this navigation's key.
        /// </summary>
        [ForeignKey("PlataformaId")]
        public virtual Plataforma Plataforma { get; set; }
        public Int16 TipoDatoId { get; set; }
        /// <summary>
        /// Same pattern: TipoDatoId holds the key for TipoDato.
        /// </summary>
        [ForeignKey("TipoDatoId")]
        public virtual TipoDato TipoDato { get; set; }
        public string Clave { get; set; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public string Valor { get; set; }

        #endregion
    }
}
