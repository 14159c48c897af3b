using System.ComponentModel.DataAnnotations;
using VallaLio.Seed.NLayer.Domain;
using System.Collections.Generic;

namespace VallaLio.Solution.SmartLoyalty.Domain.ProductContext
{
    public class ProductGroup: EntityAutoInc
    {
        /// <summary>
        /// Nombre de Producto
        /// </summary>
        [Required(ErrorMessage = "El [Nombre de Producto] es requerido.")]
        public string Name { get; set; }

        /// <summary>
        /// Descripción de Producto
        /// </summary>
        [Required(ErrorMessage = "El [Descripción] es requerido.")]
        public string Description { get; set; }
        /// <summary>
        /// Null for a top-level group. A group that has subgroups or products cannot be deleted,
        /// and UpdateProductGroup never changes this link.
        /// </summary>
        public int? ParentProductGroupId { get; set; }

        /// <summary>
        /// Navigation property: Grupo de Producto padre.
        /// </summary>
        public virtual ProductGroup ParentProductGroup { get; set; }

        /// <summary>
        /// Navigation property: Subgrupos.
        /// </summary>
        public virtual ICollection<ProductGroup> SubGroups { get; set; }
    }
}
