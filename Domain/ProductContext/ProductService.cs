using System;
using System.Collections.Generic;
using VallaLio.Seed.Adapter;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Solution.SmartLoyalty.Service.ProductContext;
using VallaLio.Solution.SmartLoyalty.Code;
namespace VallaLio.Solution.SmartLoyalty.Domain.ProductContext
{

    #region Service Implementation

    /// <summary>
    /// Lógica de negocio de Productos y Grupos de Producto
    /// </summary>
    internal class ProductService
    {
        /// <summary>
        /// The Add, Modify and Remove methods call ApplyChanges on this context. The New, Update
        /// and Delete methods only prepare or check entities and never save.
        /// </summary>
        private readonly IDataContext context;

        public ProductService(IDataContext context)
        {
            this.context = context;
        }

        #region Service reusable data views

        private IDataView<ProductGroup, int> ViewProductGroup { get { return context.GetView<ProductGroup, int>(); } }
        private IDataView<Product, int> ViewProduct { get { return context.GetView<Product, int>(); } }
        
        #endregion Service reusable data views

        #region CRUD

        /// <summary>
        /// Agregar nuevo Producto
        /// </summary>
        /// <param name="productInfo">DTO Producto</param>
        /// <returns>Entidad creada</returns>
        public Product AddProduct(ProductDto productInfo)
        {
            // The identity is assigned before Add, so the view tracks the product with its final
            // key.
            Product result = NewProduct(productInfo);
            // Each call is saved at once. Batching several products needs NewProduct plus a single
            // ApplyChanges.
            ViewProduct.Add(result);
            context.ApplyChanges();

            return result;
        }

        /// <summary>
        /// Agregar nuevo Grupo de Producto
        /// </summary>
        /// <param name="productGroupInfo">DTO Grupo de Producto</param>
        /// <returns>Entidad creada</returns>
        public ProductGroup AddProductGroup(ProductGroupDto productGroupInfo)
        {
            ProductGroup result = NewProductGroup(productGroupInfo);
            ViewProductGroup.Add(result);
            context.ApplyChanges();

            return result;
        }

        /// <summary>
        /// Nuevo Producto
        /// </summary>
        /// <param name="productInfo">DTO Producto</param>
        /// <returns>Entidad creada</returns>
        public Product NewProduct(ProductDto productInfo)
        {
            var adapter = TypeAdapterFactory.CreateTypeAdapter();

            var productEntity = adapter.Adapt<Product>(productInfo);
            // This runs after Adapt, so a mapped DTO Id cannot overwrite the generated identity.
            productEntity.GenerateNewIdentity();
            return productEntity;
        }

        /// <summary>
        /// Nuevo Grupo de Producto
        /// </summary>
        /// <param name="productGroupInfo">DTO Grupo de Producto</param>
        /// <returns>Entidad creada</returns>
        public ProductGroup NewProductGroup(ProductGroupDto productGroupInfo)
        {
            var adapter = TypeAdapterFactory.CreateTypeAdapter();

            ProductGroup productGroupEntity = adapter.Adapt<ProductGroup>(productGroupInfo);
            productGroupEntity.GenerateNewIdentity();
            return productGroupEntity;
        }

        /// <summary>
        /// Modificar Producto
        /// </summary>
        /// <param name="productInfo">DTO Producto</param>
        /// <returns>Entidad modificada</returns>
        public Product ModifyProduct(ProductDto productInfo)
        {
            // UpdateProduct throws when the product is not found, so Modify only ever receives a
            // loaded entity.
            Product product = UpdateProduct(productInfo);

            ViewProduct.Modify(product);
            context.ApplyChanges();

            return product;
        }

        /// <summary>
        /// Modificar Grupo de Producto
        /// </summary>
        /// <param name="productGroupInfo">DTO Grupo de Producto</param>
        /// <returns>Entidad modificada</returns>
        public ProductGroup ModifyProductGroup(ProductGroupDto productGroupInfo)
        {
            ProductGroup productGroup = UpdateProductGroup(productGroupInfo);

            ViewProductGroup.Modify(productGroup);
            context.ApplyChanges();

            return productGroup;
        }

        /// <summary>
        /// Actualizar Producto
        /// </summary>
        /// <param name="productInfo">DTO Producto</param>
        /// <returns>Entidad actualizada</returns>
        public Product UpdateProduct(ProductDto productInfo)
        {
            Product originalProduct = GetProduct(productInfo.Id);
            if (originalProduct == null)
                throw BusinessRulesCode.ProductNotExists.NewBusinessException();

            var adapter = TypeAdapterFactory.CreateTypeAdapter();
            // Kept because Adapt below overwrites DisabledDate with the DTO value. It is used to
            // keep the first disabling date.
            var disabledDate = originalProduct.DisabledDate;

            // The anonymous object limits the copy to the fields listed here, so Id is never
            // remapped from the DTO.
            adapter.Adapt(new
            {
                productInfo.Name,
                productInfo.Description,
                productInfo.DisabledDate,
                productInfo.ParentProduct,
                productInfo.Points,
                productInfo.ProductGroupId,
                productInfo.ProductTypeCode,
                productInfo.RetailingUnits,
                productInfo.WeightGrams,
                productInfo.DisableNote,
                productInfo.ForSale
            }, originalProduct);

             // Disabling requires a note. With a date but no note, this throws. With a note, the
             // product counts as disabled whatever date was sent. With neither, DisabledDate ends
             // up as the DTO's null, which re-enables the product.
             if(productInfo.DisabledDate != null && productInfo.DisableNote == null)
            {
                throw BusinessRulesCode.ProductDeactivateNote.NewBusinessException();
            }else
                if (productInfo.DisableNote != null)
                {
                   // A product that is already disabled keeps its original date. Otherwise the
                   // current local time is used, with the local offset.
                   originalProduct.DisabledDate = disabledDate ?? new DateTimeOffset(DateTime.Now);

                }

            return originalProduct;
        }

        /// <summary>
        /// Actualizar Grupo de Producto
        /// </summary>
        /// <param name="productGroupInfo">DTO Grupo de Producto</param>
        /// <returns>Entidad actualizada</returns>
        public ProductGroup UpdateProductGroup(ProductGroupDto productGroupInfo)
        {
            ProductGroup originalProductGroup = GetProductGroup(productGroupInfo.Id);
            if (originalProductGroup == null)
                throw BusinessRulesCode.ProductGroupNotExists.NewBusinessException();

            var adapter = TypeAdapterFactory.CreateTypeAdapter();

            // Only Name and Description change. The parent group is not updated here.
            adapter.Adapt(new
            {
                productGroupInfo.Name,
                productGroupInfo.Description
            }, originalProductGroup);

            return originalProductGroup;
        }

        /// <summary>
        /// Eliminar Grupo de Producto
        /// </summary>
        /// <param name="productGroupInfo">DTO Grupo de Producto</param>
        /// <returns>Verdadero si se eliminó</returns>
        public bool RemoveProductGroup(ProductGroupDto productGroupInfo)
        {
            // DeleteProductGroup throws on every refusal, so this method returns true or throws,
            // never false.
            ProductGroup productGroup = DeleteProductGroup(productGroupInfo);
          
            ViewProductGroup.Remove(productGroup);
            context.ApplyChanges();

            return true;
        }

        /// <summary>
        /// Eliminar Grupo de Producto
        /// </summary>
        /// <param name="productGroupInfo">DTO Grupo de Producto</param>
        /// <returns>Entidad eliminada</returns>
        public ProductGroup DeleteProductGroup(ProductGroupDto productGroupInfo)
        {
            ProductGroup productGroup = GetProductGroup(productGroupInfo.Id);

            if (productGroup == null)
                throw BusinessRulesCode.ProductGroupNotExists.NewBusinessException();

            // A group that has child groups cannot be removed. They must be moved or deleted
            // first.
            if(productGroup.SubGroups.Count>0)
                throw BusinessRulesCode.ProductGroupWithSubGroups.NewBusinessException();

            // Counts the products that point at this group. One is enough to refuse the deletion.
            int productCount = ViewProduct.Count(q => q.ProductGroupId.Equals(productGroup.Id));
            if(productCount>0)
                throw BusinessRulesCode.ProductGroupWithProducts.NewBusinessException();
           
            return productGroup;
        }

        #endregion CRUD

        #region GetById

        /// <summary>
        /// Consultar Producto por ID
        /// </summary>
        /// <param name="productId">ID del Producto</param>
        /// <returns>Entidad Producto</returns>
        public Product GetProduct(int productId)
        {
            // Callers treat a null result as "not found".
            return ViewProduct.Get(productId);
        }

        /// <summary>
        /// Consultar Grupo de Producto por ID
        /// </summary>
        /// <param name="productGroupId">ID del Grupo de Producto</param>
        /// <returns>Entidad Grupo de Producto</returns>
        public ProductGroup GetProductGroup(int productGroupId)
        {
            return ViewProductGroup.Get(productGroupId);
        }

        #endregion GetById

        #region Queries

        /// <summary>
        /// Consulta de Producto
        /// </summary>
        /// <param name="pageIndex">Página</param>
        /// <param name="pageSize">Cantidad de Registros</param>
        /// <param name="sortInfo">Información de ordenamiento</param>
        /// <returns>Listado de Productos</returns>
        public IEnumerable<Product> QueryProduct(int pageIndex, int pageSize, ICollection<SortInfo> sortInfo, FilterInfo filterInfo)
        {
            var sortings = new List<Seed.NLayer.Data.Ordering.IOrderByExpression<Product>>();
            // Sort fields are matched without regard to case. Unknown names are ignored, and the
            // sortings keep the order given.
            foreach (SortInfo sort in sortInfo)
            {
                // Sorts by the name of the related group, not by a column of Product.
                if (sort.Field.Equals("ProductGroup.Name", StringComparison.InvariantCultureIgnoreCase))
                    sortings.Add(new Seed.NLayer.Data.Ordering.OrderByExpression<Product, string>(pt => pt.ProductGroup.Name, sort.Direction));
                if (sort.Field.Equals("Id", StringComparison.InvariantCultureIgnoreCase))
                    sortings.Add(new Seed.NLayer.Data.Ordering.OrderByExpression<Product, int>(pt => pt.Id, sort.Direction));
                if (sort.Field.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                    sortings.Add(new Seed.NLayer.Data.Ordering.OrderByExpression<Product, string>(pt => pt.Name, sort.Direction));
            }

            // Query receives the same specification as CountProduct, so the page contents and the
            // total agree.
            return ViewProduct.Query(pageIndex, pageSize, sortings.ToArray(), GetProductSpecification(filterInfo));
        }

        /// <summary>
        /// Consulta de Grupo de Producto
        /// </summary>
        /// <param name="pageIndex">Página</param>
        /// <param name="pageSize">Cantidad de Registros</param>
        /// <param name="sortInfo">Información de ordenamiento</param>
        /// <returns>Listado de Grupos de Producto</returns>
        public IEnumerable<ProductGroup> QueryProductGroup(int pageIndex, int pageSize, ICollection<SortInfo> sortInfo, FilterInfo filterInfo)
        {
            var sortings = new List<Seed.NLayer.Data.Ordering.IOrderByExpression<ProductGroup>>();
            foreach (SortInfo sort in sortInfo)
            {
                if (sort.Field.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                    sortings.Add(new Seed.NLayer.Data.Ordering.OrderByExpression<ProductGroup, string>(pt => pt.Name, sort.Direction));
            }

            return ViewProductGroup.Query(pageIndex, pageSize, sortings.ToArray(), GetProductGroupSpecification(filterInfo));
        }


        /// <summary>
        /// Contar Producto
        /// </summary>
        /// <param name="filterInfo">Información del filtro</param>
        /// <returns>Cantidad de registros</returns>
        public int CountProduct(FilterInfo filterInfo)
        {
            return ViewProduct.Count(GetProductSpecification(filterInfo));
        }

        /// <summary>
        /// Contar Grupo de Producto
        /// </summary>
        /// <param name="filterInfo">Información del filtro</param>
        /// <returns>Cantidad de registros</returns>
        public int CountProductGroup(FilterInfo filterInfo)
        {
            return ViewProductGroup.Count(GetProductGroupSpecification(filterInfo));
        }

        #endregion Queries

        #region Specification

        /// <summary>
        /// Especificiacion de query
        /// </summary>
        /// <param name="filterInfo">Informacion para aplicar filtro</param>
        /// <returns>Especificacion de query</returns>
        private static Specification<Product> GetProductSpecification(FilterInfo filterInfo)
        {
            // Starts as match-all, so a null filter or an unknown Spec name returns every product.
            Specification<Product> spec = new TrueSpecification<Product>();

            if (filterInfo != null)
            {
                // Spec names are compared without regard to case. Only the one matching name adds
                // a condition.
                if (filterInfo.Spec.Equals("FullSearch", StringComparison.InvariantCultureIgnoreCase))
                    spec &= SpecProductByFullSearch(filterInfo.Value);

                if (filterInfo.Spec.Equals("Available", StringComparison.InvariantCultureIgnoreCase))
                    spec &= SpecProductForSale();
            }
            return spec;
        }

        /// <summary>
        /// Especificiacion de query
        /// </summary>
        /// <param name="filterInfo">Informacion para aplicar filtro</param>
        /// <returns>Especificacion de query</returns>
        private static Specification<ProductGroup> GetProductGroupSpecification(FilterInfo filterInfo)
        {
            Specification<ProductGroup> spec = new TrueSpecification<ProductGroup>();

            if (filterInfo != null)
                if (filterInfo.Spec.Equals("FullSearch", StringComparison.InvariantCultureIgnoreCase))
                    spec &= SpecProductGroupByFullSearch(filterInfo.Value);
            return spec;
        }




        /// <summary>
        /// Busqueda Completa
        /// </summary>
        /// <param name="value">Valor a buscar</param>
        /// <returns>Especificacion de consulta</returns>
        private static Specification<Product> SpecProductByFullSearch(string value)
        {
            // Both sides are lowercased, so the match ignores case. A product matches on its own
            // name or its group's name.
            Specification<Product> spec = new DirectSpecification<Product>(e => e.Name.ToLower().Contains(value.ToLower()));
            spec |= new DirectSpecification<Product>(e => e.ProductGroup.Name.ToLower().Contains(value.ToLower()));

            int valueId;
            // Numeric text also matches by Id. For example, "42" finds Id 42 as well as names
            // containing "42".
            if (int.TryParse(value, out valueId))
            {
                spec = spec | new DirectSpecification<Product>(e => e.Id.Equals(valueId));
            }

            return spec;
        }


        /// <summary>
        /// Especificacion de consulta por productos a la venta
        /// </summary>
        /// <returns>Especificacion de consulta</returns>
        private static Specification<Product> SpecProductForSale()
        {
            // Used by the "Available" filter to keep only products with ForSale set.
            return new DirectSpecification<Product>(e => e.ForSale);
        }

        /// <summary>
        /// Busqueda Completa
        /// </summary>
        /// <param name="value">Valor a buscar</param>
        /// <returns>Especificacion de consulta</returns>
        private static Specification<ProductGroup> SpecProductGroupByFullSearch(string value)
        {

            // A group matches when either its Name or its Description contains the value, ignoring
            // case.
            return new OrSpecification<ProductGroup>(
                   new DirectSpecification<ProductGroup>(p => p.Name.ToLower().Contains(value.ToLower())),
                   new DirectSpecification<ProductGroup>(p => p.Description.ToLower().Contains(value.ToLower()))
               );
        }

        #endregion Specification

    }
    #endregion Service Implementation
}
