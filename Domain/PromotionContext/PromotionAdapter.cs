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
            to.ValidSinceDate = dto.ValidSinceDate.Date;
            to.ValidSinceMinute = dto.ValidSinceMinute;
            to.ValidToDate = dto.ValidToDate.Date;
            to.ValidToMinute = dto.ValidToMinute;
            to.Wednesday = dto.Wednesday;
            to.EnabledForCustomer = dto.EnabledForCustomer;
            to.ReferredCode = dto.ReferredCode;
            to.Tags = dto.Tags;
            to.CustomerSpecial = dto.CustomerSpecial;
            to.GiftWeightGrams = dto.GiftWeightGrams;
        }

        public static PromotionDto AdaptToPromotionDto(this Promotion entity)
        {
            if (entity == null)
                return null;

            var dto = new PromotionDto()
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

            return dto;
        }

        public static PromotionGroup AdaptToPromotionGroup(this PromotionGroupDto dto)
        {
            if (dto == null)
            {
                return null;
            }

            var poco = new PromotionGroup()
            {
                Id = dto.Id,
                Amount = dto.Amount,
                UnitPrice = dto.UnitPrice,
                Details = dto.Details.Select(r => r.AdaptToPromotionDetail()).ToList(),
            };

            return poco;
        }

        public static PromotionGroupDto AdaptToPromotionGroupDto(this PromotionGroup entity)
        {
            if (entity == null)
            {
                return null;
            }

            var dto = new PromotionGroupDto()
            {
                Id = entity.Id,
                Amount = entity.Amount,
                UnitPrice = entity.UnitPrice,
                Details = entity.Details.Select(r => r.AdaptToPromotionDetailDto()).ToList(),
            };

            return dto;
        }
        public static PromotionApplyDto AdaptToPromotionApplyDto(this PromotionApply entity)
        {
            if (entity == null)
            {
                return null;
            }
            else
            {
                var queryBranchOffice = entity as PromotionApplyBranchOffice;

                if (queryBranchOffice != null)
                {
                    var dtoBranchOffice = new PromotionApplyDto()
                    {
                        Id = queryBranchOffice.Id,
                        Include = queryBranchOffice.Include,
                        ActivatedDate = queryBranchOffice.ActivatedDate,
                        DeactivateNote = queryBranchOffice.DeactivateNote,
                        DeactivatedDate = queryBranchOffice.DeactivatedDate,
                        ValidSinceDate = queryBranchOffice.ValidSinceDate,
                        ValidToDate = queryBranchOffice.ValidToDate,
                        BranchOffice = queryBranchOffice.BranchOffice.AdaptToBranchOfficeDto(),
                        Type = CodeConst.PromotionApplyTypeTable.BranchOffice.Code,
                        PromotionId = queryBranchOffice.PromotionId,
                    };
                    return dtoBranchOffice;
                }
                else
                {
                    var queryFranchiseGroup = entity as PromotionApplyFranchiseGroup;
                    if (queryFranchiseGroup != null)
                    {
                        var dtoFranchiseGroup = new PromotionApplyDto()
                        {
                            Id = queryFranchiseGroup.Id,
                            Include = queryFranchiseGroup.Include,
                            ActivatedDate = queryFranchiseGroup.ActivatedDate,
                            DeactivateNote = queryFranchiseGroup.DeactivateNote,
                            DeactivatedDate = queryFranchiseGroup.DeactivatedDate,
                            ValidSinceDate = queryFranchiseGroup.ValidSinceDate,
                            ValidToDate = queryFranchiseGroup.ValidToDate,
                            FranchiseGroup = queryFranchiseGroup.FranchiseGroup.AdaptToFranchiseGroupDto(),
                            Type = CodeConst.PromotionApplyTypeTable.FranchiseGroup.Code,
                            PromotionId = queryFranchiseGroup.PromotionId,
                        };
                        return dtoFranchiseGroup;
                    }
                    else
                    {
                        var queryLocation = entity as PromotionApplyLocation;
                        if (queryLocation != null)
                        {
                            var dtoLocation = new PromotionApplyDto()
                            {
                                Id = queryLocation.Id,
                                Include = queryLocation.Include,
                                ActivatedDate = queryLocation.ActivatedDate,
                                DeactivateNote = queryLocation.DeactivateNote,
                                DeactivatedDate = queryLocation.DeactivatedDate,
                                ValidSinceDate = queryLocation.ValidSinceDate,
                                ValidToDate = queryLocation.ValidToDate,
                                Location = queryLocation.Location.AdaptToLocationDto(),

                                Type = CodeConst.PromotionApplyTypeTable.Location.Code,
                                PromotionId = queryLocation.PromotionId,
                            };
                            return dtoLocation;
                        }
                        else
                        {
                            var queryRegion = entity as PromotionApplyRegion;
                            if (queryRegion != null)
                            {
                                var dtoRegion = new PromotionApplyDto()
                                {
                                    Id = queryRegion.Id,
                                    Include = queryRegion.Include,
                                    ActivatedDate = queryRegion.ActivatedDate,
                                    DeactivateNote = queryRegion.DeactivateNote,
                                    DeactivatedDate = queryRegion.DeactivatedDate,
                                    ValidSinceDate = queryRegion.ValidSinceDate,
                                    ValidToDate = queryRegion.ValidToDate,
                                    Region = queryRegion.Region.AdaptToRegionDto(),
                                    Type = CodeConst.PromotionApplyTypeTable.Region.Code,
                                    PromotionId = queryRegion.PromotionId,
                                };
                                return dtoRegion;
                            }
                        }
                    }
                }
            }
            return null;
        }

        public static PromotionDetail AdaptToPromotionDetail(this PromotionDetailDto dto)
        {
            if (dto == null)
            {
                return null;
            }

            var poco = new PromotionDetail()
            {
                Id = dto.Id,
                ArticleId = dto.ArticleId,
                Article = dto.Article.AdaptToArticle()
            };

            return poco;
        }


        public static PromotionDetailDto AdaptToPromotionDetailDto(this PromotionDetail entity)
        {
            if (entity == null)
            {
                return null;
            }

            var dto = new PromotionDetailDto()
            {
                Id = entity.Id,
                ArticleId = entity.ArticleId,
                Article = entity.Article.AdaptToArticleDto()
            };

            return dto;
        }

    }
}
