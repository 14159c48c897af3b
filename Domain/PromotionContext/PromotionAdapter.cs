/*
 * Converts promotions between domain entities and service DTOs in both directions, along with
 * their groups, group details and apply rules. Inbound, AdaptToPromotion writes DTO values onto an
 * existing Promotion, while groups and details are built as new entities. Outbound,
 * AdaptToPromotionDto walks down through AdaptToPromotionGroupDto and AdaptToPromotionDetailDto,
 * and through AdaptToPromotionApplyDto for each active apply rule. Apply rules are only converted
 * outward here; PromotionApplyAdapter handles the reverse direction and reads back the Type code
 * set here. Each method returns null, or does nothing, when handed null.
 */
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.GroupContext;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using VallaLio.Solution.SmartLoyalty.Domain.RegionContext;
using VallaLio.Solution.SmartLoyalty.Service.PromotionContext;
using System;
using System.Linq;

namespace VallaLio.Solution.SmartLoyalty.Domain.PromotionContext
{
    internal static class PromotionAdapter
    {
        /// <summary>
        /// Updates an existing entity in place rather than creating one, so Id, CreatedDate, Groups
        /// and the apply rules on the target are not assigned here; only the fields listed below
        /// are overwritten. Nothing happens if either argument is null.
        /// </summary>
        public static void AdaptToPromotion(this PromotionDto dto, Promotion to)
        {
            if (dto == null || to == null)
                return;

            to.ActivatedDate = dto.ActivatedDate;
            to.Description = dto.Description;
            to.Points = dto.Points;
            to.DeactivateNote = dto.DeactivateNote;
            to.DeactivatedDate = dto.DeactivatedDate;
            to.Friday = dto.Friday;
            to.Holiday = dto.Holiday;
            to.MandatoryForAll = dto.MandatoryForAll;
            to.Monday = dto.Monday;
            to.Name = dto.Name;
            to.OnlyLoyal = dto.OnlyLoyal;
            to.Price = dto.Price;
            to.Quantity = dto.Quantity;
            to.Saturday = dto.Saturday;
            to.Sunday = dto.Sunday;
            to.Thursday = dto.Thursday;
            to.Tuesday = dto.Tuesday;
            // Keeps only the calendar day, so a DTO value at 15:30 is stored as midnight of that
            // same day; the time of day is not taken from here, and ValidSinceMinute is copied on
            // its own.
            to.ValidSinceDate = dto.ValidSinceDate.Date;
            to.ValidSinceMinute = dto.ValidSinceMinute;
            // Same truncation for the end of the validity window, with ValidToMinute copied
            // separately.
            to.ValidToDate = dto.ValidToDate.Date;
            to.ValidToMinute = dto.ValidToMinute;
            to.Wednesday = dto.Wednesday;
            to.EnabledForCustomer = dto.EnabledForCustomer;
            to.ReferredCode = dto.ReferredCode;
            to.Tags = dto.Tags;
            to.CustomerSpecial = dto.CustomerSpecial;
            to.GiftWeightGrams = dto.GiftWeightGrams;
        }

        /// <summary>
        /// Builds a fresh DTO that includes Id and CreatedDate, which the inbound method never
        /// writes back. Groups and AppliesTo must be non-null collections, because Select on a null
        /// sequence throws ArgumentNullException.
        /// </summary>
        public static PromotionDto AdaptToPromotionDto(this Promotion entity)
        {
            if (entity == null)
                return null;

            // Apply rules with a DeactivatedDate are left out, so a promotion with three rules,
            // one of them deactivated, yields two PromotionApplyDtos. A rule whose subtype
            // AdaptToPromotionApplyDto does not recognise becomes a null entry in that list.
            return new PromotionDto()
            {
                Id = entity.Id,
                ActivatedDate = entity.ActivatedDate,
                CreatedDate = entity.CreatedDate,
                DeactivateNote = entity.DeactivateNote,
                DeactivatedDate = entity.DeactivatedDate,
                Description = entity.Description,
                Name = entity.Name,
                ValidSinceDate = entity.ValidSinceDate,
                ValidToDate = entity.ValidToDate,
                Points = entity.Points,
                EnabledForCustomer = entity.EnabledForCustomer,
                Friday = entity.Friday,
                GiftWeightGrams = entity.GiftWeightGrams,
                Groups = entity.Groups.Select(r => r.AdaptToPromotionGroupDto()).ToList(),
                Holiday = entity.Holiday,
                MandatoryForAll = entity.MandatoryForAll,
                Monday = entity.Monday,
                OnlyLoyal = entity.OnlyLoyal,
                Price = entity.Price,
                Quantity = entity.Quantity,
                ReferredCode = entity.ReferredCode,
                Saturday = entity.Saturday,
                Sunday = entity.Sunday,
                Tags = entity.Tags,
                Thursday = entity.Thursday,
                Tuesday = entity.Tuesday,
                ValidSinceMinute = entity.ValidSinceMinute,
                ValidToMinute = entity.ValidToMinute,
                Wednesday = entity.Wednesday,
                CustomerSpecial = entity.CustomerSpecial,
                PromotionApplyDtos = entity.AppliesTo.Where(a => !a.DeactivatedDate.HasValue).Select(r => r.AdaptToPromotionApplyDto()).ToList(),
            };
        }

        /// <summary>
        /// Creates a new group entity. Details must be non-null, and each detail DTO is converted
        /// through AdaptToPromotionDetail.
        /// </summary>
        public static PromotionGroup AdaptToPromotionGroup(this PromotionGroupDto dto)
        {
            if (dto == null)
            {
                return null;
            }

            return new PromotionGroup()
            {
                Id = dto.Id,
                Amount = dto.Amount,
                UnitPrice = dto.UnitPrice,
                Details = dto.Details.Select(r => r.AdaptToPromotionDetail()).ToList(),
            };
        }

        /// <summary>
        /// Mirror of AdaptToPromotionGroup, with the same non-null requirement on Details.
        /// </summary>
        public static PromotionGroupDto AdaptToPromotionGroupDto(this PromotionGroup entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new PromotionGroupDto()
            {
                Id = entity.Id,
                Amount = entity.Amount,
                UnitPrice = entity.UnitPrice,
                Details = entity.Details.Select(r => r.AdaptToPromotionDetailDto()).ToList(),
            };
        }
        /// <summary>
        /// Chooses the DTO shape by testing the runtime subtype in a fixed order: branch office,
        /// franchise group, location, region. Each branch copies the shared PromotionApply fields
        /// and converts only its own target. It also stamps Type with the matching code from
        /// CodeConst.PromotionApplyTypeTable, which PromotionApplyAdapter.AdaptTo later compares to
        /// decide which key to restore.
        /// </summary>
        public static PromotionApplyDto AdaptToPromotionApplyDto(this PromotionApply entity)
        {
            if (entity == null)
            {
                return null;
            }
            else
            {
                var branchOfficeApply = entity as PromotionApplyBranchOffice;

                if (branchOfficeApply != null)
                {
                    // Only BranchOffice is filled here; FranchiseGroup, Location and Region stay
                    // at their defaults, so Type is the field that tells which target is set.
                    return new PromotionApplyDto()
                    {
                        Id = branchOfficeApply.Id,
                        Include = branchOfficeApply.Include,
                        ActivatedDate = branchOfficeApply.ActivatedDate,
                        DeactivateNote = branchOfficeApply.DeactivateNote,
                        DeactivatedDate = branchOfficeApply.DeactivatedDate,
                        ValidSinceDate = branchOfficeApply.ValidSinceDate,
                        ValidToDate = branchOfficeApply.ValidToDate,
                        BranchOffice = branchOfficeApply.BranchOffice.AdaptToBranchOfficeDto(),
                        Type = CodeConst.PromotionApplyTypeTable.BranchOffice.Code,
                        PromotionId = branchOfficeApply.PromotionId,
                    };
                }
                else
                {
                    var franchiseGroupApply = entity as PromotionApplyFranchiseGroup;
                    if (franchiseGroupApply != null)
                    {
                        return new PromotionApplyDto()
                        {
                            Id = franchiseGroupApply.Id,
                            Include = franchiseGroupApply.Include,
                            ActivatedDate = franchiseGroupApply.ActivatedDate,
                            DeactivateNote = franchiseGroupApply.DeactivateNote,
                            DeactivatedDate = franchiseGroupApply.DeactivatedDate,
                            ValidSinceDate = franchiseGroupApply.ValidSinceDate,
                            ValidToDate = franchiseGroupApply.ValidToDate,
                            FranchiseGroup = franchiseGroupApply.FranchiseGroup.AdaptToFranchiseGroupDto(),
                            Type = CodeConst.PromotionApplyTypeTable.FranchiseGroup.Code,
                            PromotionId = franchiseGroupApply.PromotionId,
                        };
                    }
                    else
                    {
                        var locationApply = entity as PromotionApplyLocation;
                        if (locationApply != null)
                        {
                            return new PromotionApplyDto()
                            {
                                Id = locationApply.Id,
                                Include = locationApply.Include,
                                ActivatedDate = locationApply.ActivatedDate,
                                DeactivateNote = locationApply.DeactivateNote,
                                DeactivatedDate = locationApply.DeactivatedDate,
                                ValidSinceDate = locationApply.ValidSinceDate,
                                ValidToDate = locationApply.ValidToDate,
                                Location = locationApply.Location.AdaptToLocationDto(),

                                Type = CodeConst.PromotionApplyTypeTable.Location.Code,
                                PromotionId = locationApply.PromotionId,
                            };
                        }
                        else
                        {
                            var regionApply = entity as PromotionApplyRegion;
                            if (regionApply != null)
                            {
                                return new PromotionApplyDto()
                                {
                                    Id = regionApply.Id,
                                    Include = regionApply.Include,
                                    ActivatedDate = regionApply.ActivatedDate,
                                    DeactivateNote = regionApply.DeactivateNote,
                                    DeactivatedDate = regionApply.DeactivatedDate,
                                    ValidSinceDate = regionApply.ValidSinceDate,
                                    ValidToDate = regionApply.ValidToDate,
                                    Region = regionApply.Region.AdaptToRegionDto(),
                                    Type = CodeConst.PromotionApplyTypeTable.Region.Code,
                                    PromotionId = regionApply.PromotionId,
                                };
                            }
                        }
                    }
                }
            }
            // Reached only when the entity is a PromotionApply of none of the four subtypes tested
            // above.
            return null;
        }

        /// <summary>
        /// Sets both ArticleId and the converted Article, so the new detail carries the key and the
        /// nested object together.
        /// </summary>
        public static PromotionDetail AdaptToPromotionDetail(this PromotionDetailDto dto)
        {
            if (dto == null)
            {
                return null;
            }

            return new PromotionDetail()
            {
                Id = dto.Id,
                ArticleId = dto.ArticleId,
                Article = dto.Article.AdaptToArticle()
            };
        }


        /// <summary>
        /// Outbound counterpart of AdaptToPromotionDetail, converting the article through
        /// AdaptToArticleDto.
        /// </summary>
        public static PromotionDetailDto AdaptToPromotionDetailDto(this PromotionDetail entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new PromotionDetailDto()
            {
                Id = entity.Id,
                ArticleId = entity.ArticleId,
                Article = entity.Article.AdaptToArticleDto()
            };
        }

    }
}
