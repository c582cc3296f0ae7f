/*
 * Person data that Usuario points to through PersonaId: names, phone, company, contract number,
 * business line and avatar.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Servicios.Entidad
{
    public class Persona
    {
        #region Propiedades
        [Key]
        public int PersonaId { get; set; }
        public string Nombres { get; set; }
        public string Apellidos { get; set; }
        public string Telefono { get; set; }
        public string NombreEmpresa { get; set; }
        public string NoContratoMelvetix { get; set; }
        /// <summary>
        /// A plain string here, not a key to the GiroEmpresa entity.
        /// </summary>
        public string GiroEmpresa { get; set; }
        public string Avatar { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime FechaRegistro { get; set; }


        #endregion
    }
}
