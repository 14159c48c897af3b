/*
 * Exercises ProductService against the shared database: products and groups are added, modified,
 * read, searched, paged, counted and deleted, and each rule reports its own BusinessRulesException
 * code. Each step uses a fresh context, so later steps read what earlier ones saved, with ids
 * carried across in locals. NewProduct is internal and static, so other classes in the assembly
 * can call it, as the promotion tests do with their own variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using VallaLio.Solution.SmartLoyalty.Service.ProductContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    [Collection("Database")]
    public class ProductTests
    {
        private readonly Database database;

        public ProductTests(Database database)
        {
            this.database = database;
        }

        /// <summary>A product of a new group, through ProductService.</summary>
        internal static Product NewProduct(DataContext context, string name, int points, int weightGrams = 0)
        {
            // Each call makes its own group named after the product, so a group made here holds
            // exactly that one product and cannot be removed while it does.
            var service = new ProductService(context);
            var group = service.AddProductGroup(new ProductGroupDto { Name = "grupo " + name, Description = "grupo de " + name });
            // The new product is always for sale, in single units. Weight defaults to 0 grams.
            return service.AddProduct(new ProductDto { Name = name, Description = name, Points = points, ProductGroupId = group.Id, ForSale = true, RetailingUnits = 1, WeightGrams = weightGrams });
        }

        [Fact]
        public void ProductsAndGroupsAreAddedModifiedFoundPagedCountedAndAnUnusedGroupDeleted()
        {
            int productId, usedGroupId, emptyGroupId;
            using (var context = database.NewContext())
            {
                var service = new ProductService(context);
                var group = service.AddProductGroup(new ProductGroupDto { Name = "Panificados PT1", Description = "Pan y facturas" });
                var product = service.AddProduct(new ProductDto { Name = "Medialuna PT1", Description = "de manteca", Points = 5, ProductGroupId = group.Id, ForSale = true, RetailingUnits = 12, WeightGrams = 40 });
                // This product is not for sale, so the "Available" filter is later expected to
                // leave it out.
                service.AddProduct(new ProductDto { Name = "Tostado PT1", Description = "jamón y queso", Points = 8, ProductGroupId = group.Id, ForSale = false, RetailingUnits = 1 });
                productId = product.Id;
                usedGroupId = group.Id;
                // This group gets no products, which makes it the one the test can delete.
                emptyGroupId = service.AddProductGroup(new ProductGroupDto { Name = "Vacío PT1", Description = "sin productos" }).Id;
            }
            using (var context = database.NewContext())
            {
                var service = new ProductService(context);
                // The whole DTO is restated. The test then expects the description, points, units
                // and weight to change, and the group to keep the same Id under its new name.
                service.ModifyProduct(new ProductDto { Id = productId, Name = "Medialuna PT1", Description = "de grasa", Points = 6, ProductGroupId = usedGroupId, ForSale = true, RetailingUnits = 6, WeightGrams = 45 });
                service.ModifyProductGroup(new ProductGroupDto { Id = usedGroupId, Name = "Panadería PT1", Description = "Pan y facturas" });
            }
            using (var context = database.NewContext())
            {
                var service = new ProductService(context);
                var product = service.GetProduct(productId);
                // Comparing two object arrays checks all five values in one assertion. The group
                // name shows that GetProduct returns the related group with its renamed value.
                Assert.Equal(new object[] { "de grasa", 6, 6, 45, "Panadería PT1" }, new object[] { product.Description, product.Points, product.RetailingUnits, product.WeightGrams, product.ProductGroup.Name });

                var byName = new List<SortInfo> { new SortInfo { Field = "Name", Direction = OrderDirection.Ascending } };
                // The lower-case "pt1" matches names written "PT1", so the search does not depend
                // on case.
                var search = new FilterInfo { Spec = "FullSearch", Value = "pt1" };
                Assert.Equal(new[] { "Medialuna PT1", "Tostado PT1" }, service.QueryProduct(1, 10, byName, search).Select(p => p.Name));
                // Sorted by name, Medialuna comes first, so page 2 of size 1 holds Tostado.
                Assert.Equal(new[] { "Tostado PT1" }, service.QueryProduct(2, 1, byName, search).Select(p => p.Name));
                Assert.Equal(2, service.CountProduct(search));
                // Searching by the Id as text also finds the product. A page of 1000 keeps
                // products from other tests from pushing it off the first page.
                Assert.Contains(productId, service.QueryProduct(1, 1000, byName, new FilterInfo { Spec = "FullSearch", Value = productId.ToString() }).Select(p => p.Id));
                Assert.Contains(productId, service.QueryProduct(1, 1000, byName, new FilterInfo { Spec = "Available" }).Select(p => p.Id));
                // Tostado has ForSale false and is missing from "Available", while the for-sale
                // Medialuna is present.
                Assert.DoesNotContain("Tostado PT1", service.QueryProduct(1, 1000, byName, new FilterInfo { Spec = "Available" }).Select(p => p.Name));

                var groups = new FilterInfo { Spec = "FullSearch", Value = "PT1" };
                // Only the renamed group and the empty group still match "PT1". The old name
                // "Panificados" is gone.
                Assert.Equal(new[] { "Panadería PT1", "Vacío PT1" }, service.QueryProductGroup(1, 10, byName, groups).Select(g => g.Name));
                Assert.Equal(2, service.CountProductGroup(groups));

                // Deleting the empty group returns true, and a later read returns null instead of
                // throwing.
                Assert.True(service.RemoveProductGroup(new ProductGroupDto { Id = emptyGroupId }));
                Assert.Null(service.GetProductGroup(emptyGroupId));
            }
        }

        [Fact]
        public void ProductRulesAnswerWithTheirErrors()
        {
            int productId, usedGroupId, parentGroupId;
            using (var context = database.NewContext())
            {
                var product = NewProduct(context, "Alfajor PT2", 3);
                productId = product.Id;
                usedGroupId = product.ProductGroupId;
                // The parent is never added to a view. It is saved through the child that points
                // to it, which is why its Id is read only after ApplyChanges.
                var parent = new ProductGroup { Name = "Golosinas PT2", Description = "con subgrupo" };
                context.GetView<ProductGroup, int>().Add(new ProductGroup { Name = "Chicles PT2", Description = "subgrupo", ParentProductGroup = parent });
                context.ApplyChanges();
                parentGroupId = parent.Id;
            }
            using (var context = database.NewContext())
            {
                var service = new ProductService(context);
                Assert.Equal(BusinessRulesCode.ProductGroupWithProducts.Code,
                    Assert.Throws<BusinessRulesException>(() => service.RemoveProductGroup(new ProductGroupDto { Id = usedGroupId })).Code);
                Assert.Equal(BusinessRulesCode.ProductGroupWithSubGroups.Code,
                    Assert.Throws<BusinessRulesException>(() => service.RemoveProductGroup(new ProductGroupDto { Id = parentGroupId })).Code);
                Assert.Equal(BusinessRulesCode.ProductGroupNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.RemoveProductGroup(new ProductGroupDto { Id = -1 })).Code);
                Assert.Equal(BusinessRulesCode.ProductGroupNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ModifyProductGroup(new ProductGroupDto { Id = -1, Name = "x", Description = "x" })).Code);
                Assert.Equal(BusinessRulesCode.ProductNotExists.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ModifyProduct(new ProductDto { Id = -1, Name = "x" })).Code);
                Assert.Equal(BusinessRulesCode.ProductDeactivateNote.Code,
                    Assert.Throws<BusinessRulesException>(() => service.ModifyProduct(new ProductDto { Id = productId, Name = "Alfajor PT2", ProductGroupId = usedGroupId, DisabledDate = DateTimeOffset.UtcNow })).Code);
            }
            using (var context = database.NewContext())
            {
                var service = new ProductService(context);
                // The reverse case: a note with no date disables the product, and the service
                // fills in DisabledDate itself.
                var disabled = service.ModifyProduct(new ProductDto { Id = productId, Name = "Alfajor PT2", ProductGroupId = usedGroupId, DisableNote = "discontinuado" });
                Assert.NotNull(service.GetProduct(productId).DisabledDate);
                Assert.Equal("discontinuado", disabled.DisableNote);
                var since = disabled.DisabledDate;
                // The product is renamed while the same note is sent, and the stored DisabledDate
                // must equal the one set before.
                service.ModifyProduct(new ProductDto { Id = productId, Name = "Alfajor PT2 grande", ProductGroupId = usedGroupId, DisableNote = "discontinuado" });
                Assert.Equal(since, service.GetProduct(productId).DisabledDate); // a later change keeps the date it was disabled
            }
        }
    }
}
