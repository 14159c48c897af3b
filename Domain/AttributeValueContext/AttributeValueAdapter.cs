/*
 * Extension methods convert attribute value entities to and from their DTO, always copying Id,
 * AttributeCode and Value. A null input yields null, or leaves the target unchanged.
 */
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Domain.AttributeValueContext
{
    internal static class AttributeValueAdapter
    {
        public static AttributeValueDto AdaptToAttributeValueDto(this AttributeValue entity)
        {
            return entity == null
                ? null
                : new AttributeValueDto
                {
                    Id = entity.Id,
                    AttributeCode = entity.AttributeCode,
                    Value = entity.Value
                };
        }

        /// <summary>
        /// The method is generic so callers pick the concrete subclass, as with
        /// AdaptTo&lt;LocationAttributeValue&gt;(). Because T must be a class, default(T) is null
        /// on null input.
        /// </summary>
        public static T AdaptTo<T>(this AttributeValueDto dto) where T : AttributeValue, new()
        {
            if (dto == null) return default(T);
            return new T
            {
                Id = dto.Id,
                AttributeCode = dto.AttributeCode,
                Value = dto.Value
            };
        }

        /// <summary>
        /// Overwrites an existing entity in place, including its Id. Nothing happens if either
        /// argument is null.
        /// </summary>
        public static void AdaptToAttributeValue(this AttributeValueDto dto, AttributeValue to)
        {
            if (dto == null || to == null) return;
            to.Value = dto.Value;
            to.AttributeCode = dto.AttributeCode;
            to.Id = dto.Id;
        }
    }
}
