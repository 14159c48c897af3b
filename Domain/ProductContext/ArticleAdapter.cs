/*
 * Maps between Article entities and ArticleDto, copying only Id and Name. Either direction returns
 * null for a null input.
 */
using VallaLio.Solution.SmartLoyalty.Service.ProductContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.ProductContext
{
    internal static class ArticleAdapter
    {
        public static Article AdaptToArticle(this ArticleDto dto)
        {
            if (dto == null) return null;
            return new Article { Id = dto.Id, Name = dto.Name };
        }

        public static ArticleDto AdaptToArticleDto(this Article entity)
        {
            if (entity == null) return null;
            return new ArticleDto { Id = entity.Id, Name = entity.Name };
        }
    }
}
