/*
 * Extension methods mapping exchange options between service DTOs and domain entities in both
 * directions. Reading an entity builds a tree: the option maps its Groups, each group maps its
 * Details, and each detail maps its Article through the product-context adapters. Writing back
 * differs at the top level: the option DTO is copied onto an existing entity in place, while
 * groups and details are built as new objects.
 */
using System.Linq;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Service.ExchangeOptionContext;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext
{
    static class ExchangeOptionAdapter
    {
        #region ExchangeOption Adpaters
        /// <summary>
        /// Overwrites the scalar fields of an already loaded entity and leaves Id and Groups
        /// untouched, so the entity keeps its identity. If either argument is null, nothing
        /// changes.
        /// </summary>
        public static void AdaptToExchangeOption(this ExchangeOptionDto dto, ExchangeOption to)
        {
            if (dto == null || to == null)
                return;

            to.Name = dto.Name;
            to.ActivatedDate = dto.ActivatedDate;
            to.DeactivateNote = dto.DeactivateNote;
            to.DeactivatedDate = dto.DeactivatedDate;
            to.Description = dto.Description;
            to.Points = dto.Points;
            // A missing DTO price is stored as 0, so Price = null becomes 0 on the entity.
            to.Price = dto.Price ?? 0;
            to.Quantity = dto.Quantity;
            to.ValidSinceDate = dto.ValidSinceDate;
            to.ValidToDate = dto.ValidToDate;
            to.ReferredCode = dto.ReferredCode;
        }
        #endregion

        #region ExchangeOptionGroup Adapters
        public static ExchangeOptionGroup AdaptToExchangeOptionGroup(this ExchangeOptionGroupDto dto) => dto == null ? null
          : new ExchangeOptionGroup()
          {
              Id = dto.Id,
              Amount = dto.Amount,
              Details = dto.Details.Select(r => r.AdaptToExchangeOptionDetail()).ToList()
          };

        public static ExchangeOptionGroupDto AdaptToExchangeOptionGroupDto(this ExchangeOptionGroup entity) => entity == null ? null
            : new ExchangeOptionGroupDto()
            {
                Id = entity.Id,
                Amount = entity.Amount,
                Details = entity.Details.Select(r => r.AdaptToExchangeOptionDetailDto()).ToList()
            };

        #endregion

        #region ExchangeOptionDetail Adpaters
        public static ExchangeOptionDetail AdaptToExchangeOptionDetail(this ExchangeOptionDetailDto dto) => dto == null ? null
            : new ExchangeOptionDetail()
            {
                Id = dto.Id,
                ArticleId = dto.ArticleId,
                Article = dto.Article.AdaptToArticle()
            };


        public static ExchangeOptionDetailDto AdaptToExchangeOptionDetailDto(this ExchangeOptionDetail entity) => entity == null ? null
            : new ExchangeOptionDetailDto()
            {
                Id = entity.Id,
                ArticleId = entity.ArticleId,
                Article = entity.Article.AdaptToArticleDto()
            };
        #endregion

        #region ExchangeOption Adpaters
        public static ExchangeOptionDto AdaptToExchangeOptionDto(this ExchangeOption entity) => entity == null ? null
            : new ExchangeOptionDto()
            {
                Id = entity.Id,
                Description = entity.Description,
                Name = entity.Name,
                Points = entity.Points,
                DeactivatedDate = entity.DeactivatedDate,
                DeactivateNote = entity.DeactivateNote,
                ActivatedDate = entity.ActivatedDate,
                ValidSinceDate = entity.ValidSinceDate,
                ValidToDate = entity.ValidToDate,
                Groups = entity.Groups.Select(r => r.AdaptToExchangeOptionGroupDto()).ToList(),
                Price = entity.Price,
                Quantity = entity.Quantity,
                ReferredCode = entity.ReferredCode

            };
        #endregion
    }
}
