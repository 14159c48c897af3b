using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.GroupContext;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.PromotionContext
{
    /// <summary>
    /// Entidad de promociones
    /// </summary>
    public class Promotion : EntityAutoInc
    {
        public Promotion()
        {
            // Only MarketingDivisions starts as an empty set. Groups, ApplyFranchises and
            // AppliesTo stay null until assigned or loaded.
            MarketingDivisions = new HashSet<GroupMarketingDivision>();
        }
        /// <summary>
        /// Nombre
        /// </summary>
        [Required(ErrorMessage = "El [Nombre] es requerido.")]
        public string Name { get; set; }

        /// <summary>
        /// Descripción
        /// </summary>
        [Required(ErrorMessage = "El [Descripción] es requerido.")]
        public string Description { get; set; }

        public int Points { get; set; }

        public int? Quantity { get; set; }

        /// <summary>
        /// Fecha de promoción - Desde
        /// </summary>
        public DateTime ValidSinceDate { get; set; }

        /// <summary>
        /// Fecha de promoción - Hasta
        /// </summary>
        public DateTime ValidToDate { get; set; }

        /// <summary>
        /// Minuto del día de promoción - Desde
        /// </summary>
        public int ValidSinceMinute { get; set; }

        /// <summary>
        /// Minuto del día de promoción - Hasta
        /// </summary>
        public int ValidToMinute { get; set; }



        /// <summary>
        /// Activación de Promoción
        /// </summary>
        public DateTimeOffset? ActivatedDate { get; set; }

        /// <summary>
        /// Desactivación de Promoción
        /// </summary>
        public DateTimeOffset? DeactivatedDate { get; set; }

        /// <summary>
        /// Pairs with DeactivatedDate. The adapter copies both exactly as sent.
        /// </summary>
        public string DeactivateNote { get; set; }


        /// <summary>
        /// Dias validos
        /// </summary>
        public bool Sunday { get; set; }

        /// <summary>
        /// Dias validos
        /// </summary>
        public bool Monday { get; set; }

        /// <summary>
        /// Dias validos
        /// </summary>
        public bool Tuesday { get; set; }

        /// <summary>
        /// Dias validos
        /// </summary>
        public bool Wednesday { get; set; }

        /// <summary>
        /// Dias validos
        /// </summary>
        public bool Thursday { get; set; }

        /// <summary>
        /// Dias validos
        /// </summary>
        public bool Friday { get; set; }

        /// <summary>
        /// Dias validos
        /// </summary>
        public bool Saturday { get; set; }

        /// <summary>
        /// Dias validos
        /// </summary>
        public bool Holiday { get; set; }

        public bool OnlyLoyal { get; set; }

        /// <summary>
        /// A decimal keeps the price free of binary floating-point rounding.
        /// </summary>
        public decimal Price { get; set; }

        public bool MandatoryForAll { get; set; }

        /// <summary>
        /// AdaptToPromotion never sets this value, so updating from a DTO keeps the stored creation
        /// date.
        /// </summary>
        public DateTimeOffset CreatedDate { get; set; }

        public int? EnabledForCustomer { get; set; }

        public string ReferredCode { get; set; }

        public string Tags { get; set; }

        public int GiftWeightGrams { get; set; }

        public bool CustomerSpecial { get; set; }

        #region Navegaciones

        /// <summary>
        /// Navegación hacia los grupos de promoción de la promoción
        /// </summary>
        public virtual ICollection<PromotionGroup> Groups { get; set; }

        /// <summary>
        /// Navegación hacia las divisiones de venta
        /// </summary>
        public virtual ICollection<GroupMarketingDivision> MarketingDivisions { get; set; }

        /// <summary>
        /// Navegación hacia las promociones aplicables por franquicias
        /// </summary>
        public virtual ICollection<PromotionApplyFranchise> ApplyFranchises { get; set; }

        /// <summary>
        /// Navegación hacia lo que aplica la promoción
        /// </summary>
        public virtual ICollection<PromotionApply> AppliesTo { get; set; }

        #endregion 
    }
}
