/*
 * Turns a PromotionApplyDto back into a concrete apply rule entity of a type the caller picks.
 * AdaptTo<T> copies the shared fields first. It then uses the Type code written by
 * PromotionAdapter.AdaptToPromotionApplyDto to choose which target key to restore, and clears the
 * navigation reference so that only the key is set.
 */
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
using VallaLio.Solution.SmartLoyalty.Domain.RegionContext;
using VallaLio.Solution.SmartLoyalty.Service.PromotionContext;
using System;

namespace VallaLio.Solution.SmartLoyalty.Domain.PromotionContext
{
    public static class PromotionApplyAdapter
    {
        /// <summary>
        /// T must match dto.Type; when it does not, each as-cast yields null and only the shared
        /// fields are set. Type must be non-null, since Equals is called on it. For the matching
        /// code, the corresponding nested DTO (BranchOffice, FranchiseGroup, Location or Region)
        /// must also be non-null, because its Id is read. A null dto returns default(T), which is
        /// null.
        /// </summary>
        internal static T AdaptTo<T>(this PromotionApplyDto dto)
            where T : PromotionApply, new()
        {
            if (dto == null)
            {
                return default(T);
            }

            var poco = new T()
            {
                Id = dto.Id,
                Include = dto.Include,
                PromotionId = dto.PromotionId,
                ActivatedDate = dto.ActivatedDate,
                DeactivateNote = dto.DeactivateNote,
                DeactivatedDate = dto.DeactivatedDate,
                ValidSinceDate = dto.ValidSinceDate,
                ValidToDate = dto.ValidToDate,
            };

            PromotionApply apply = poco;

            // For a branch office rule, the reference is cleared and BranchOfficeId is set from
            // the nested DTO's Id; the branches below follow the same pattern.
            if (dto.Type.Equals(CodeConst.PromotionApplyTypeTable.BranchOffice.Code))
            {
                var query = apply as PromotionApplyBranchOffice;
                if (query != null)
                    query.BranchOffice = null;

                var query2 = apply as PromotionApplyBranchOffice;
                if (query2 != null)
                    query2.BranchOfficeId = dto.BranchOffice.Id;
            }
            else
                if (dto.Type.Equals(CodeConst.PromotionApplyTypeTable.FranchiseGroup.Code))
                {
                    var query = apply as PromotionApplyFranchiseGroup;
                    if (query != null)
                        query.FranchiseGroup = null;

                    var query2 = apply as PromotionApplyFranchiseGroup;
                    if (query2 != null)
                        query2.FranchiseGroupId = dto.FranchiseGroup.Id;
                }
                else
                    if (dto.Type.Equals(CodeConst.PromotionApplyTypeTable.Location.Code))
                    {
                        var query = apply as PromotionApplyLocation;
                        if (query != null)
                            query.Location = null;

                        var query2 = apply as PromotionApplyLocation;
                        if (query2 != null)
                            query2.LocationId = dto.Location.Id;

                        // Location rules also take LocationTypeCode from the nested location DTO.
                        var query3 = apply as PromotionApplyLocation;
                        if (query3 != null)
                            query3.LocationTypeCode = dto.Location.LocationTypeCode;
                    }
                    else
                        if (dto.Type.Equals(CodeConst.PromotionApplyTypeTable.Region.Code))
                        {
                            var query = apply as PromotionApplyRegion;
                            if (query != null)
                                query.Region = null;

                            var query2 = apply as PromotionApplyRegion;
                            if (query2 != null)
                                query2.RegionId = dto.Region.Id;
                        }

            return poco;
        }

    }
}
