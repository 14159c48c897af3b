/*
 * Creates, updates, lists and counts regions through one shared data context. Each region holds a
 * set of locations and a set of responsible staff groups. AddRegion and ModifyRegion wrap
 * NewRegion and UpdateRegion and then call ApplyChanges. The inner methods only stage adds, edits
 * and removals on the context's views and leave the save to the caller. UpdateRegion syncs the
 * region's child rows against the incoming DTO through UpdateRegionLocations and
 * UpdateRegionResponsibles. QueryRegion and CountRegion build the same filter specification from
 * FilterInfo, so a page and its total count agree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Service.RegionContext;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain.Specification;

namespace VallaLio.Solution.SmartLoyalty.Domain.RegionContext
{
    internal class RegionService
    {
        #region Constructor

        public RegionService(IDataContext context)
        {
            this.context = context;
        }

        #endregion

        #region Private properties

        /// <summary>
        /// All three view properties below use this context and ask it for their view on each
        /// access. Every staged change therefore lands in this one context until ApplyChanges runs.
        /// </summary>
        private readonly IDataContext context;

        private IDataView<Region, int> ViewRegions
        {
            get { return this.context.GetView<Region, int>(); }
        }

        private IDataView<RegionLocation, int> ViewRegionLocations
        {
            get { return this.context.GetView<RegionLocation, int>(); }
        }

        private IDataView<RegionResponsible, int> ViewRegionResponsible
        {
            get { return this.context.GetView<RegionResponsible, int>(); }
        }
        #endregion

        // Funciones del service
        public Region AddRegion(RegionDto regionInfo)
        {
            // NewRegion only stages the new region and ApplyChanges is what writes it. A caller
            // that uses NewRegion directly can batch several changes into one save.
            Region region = NewRegion(regionInfo);
            this.context.ApplyChanges();
            return region;
        }

        public Region NewRegion(RegionDto regionInfo)
        {
            if (regionInfo.Code != null)
            {
                // Codes are compared without regard to case, so "north" is rejected when "NORTH"
                // already exists. A null code skips this check because a GUID string is assigned
                // to it below.
                if (ViewRegions.Exists(r => r.Code.Equals(regionInfo.Code, StringComparison.InvariantCultureIgnoreCase)))
                {
                    throw BusinessRulesCode.RegionExists.NewBusinessException();
                }
            }

            // TrimRegion rewrites the DTO in place and needs a non-null Name. A Code made only of
            // spaces becomes an empty string, not null, so it is kept rather than replaced with a
            // GUID.
            TrimRegion(regionInfo);

            Region regionDB = new Region
            {
                Code = regionInfo.Code == null ? Guid.NewGuid().ToString() : regionInfo.Code,
                Name = regionInfo.Name,
                Description = regionInfo.Description,
            };

            // Only LocationId and GroupStaffId are copied. The child rows are tied to the region
            // by being placed in its collections, not by setting RegionId. Locations and
            // Responsibles on the DTO must not be null, or Select throws.
            IEnumerable<RegionLocation> locations = regionInfo.Locations
                .Select(regionLocationDto => new RegionLocation
                {
                    LocationId = regionLocationDto.LocationId,
                }).ToList();

            IEnumerable<RegionResponsible> responsibles = regionInfo.Responsibles
                .Select(regionResponsibleDto => new RegionResponsible
                {
                    GroupStaffId = regionResponsibleDto.GroupStaffId,
                }).ToList();

            regionDB.Locations =  locations.ToList();
            regionDB.Responsibles = responsibles.ToList();
            regionDB.GenerateNewIdentity();

            ViewRegions.Add(regionDB);
            return regionDB;
        }

        public Region ModifyRegion(RegionDto regionInfo)
        {
            Region regionUpdated = UpdateRegion(regionInfo);
            this.context.ApplyChanges();
            return regionUpdated;
        }

        public Region UpdateRegion(RegionDto regionInfo)
        {
            // The DTO's Id selects the stored region. Code, Name and Description are then taken
            // from the DTO.
            Region regionDB = GetRegion(regionInfo.Id);

            if (null == regionDB)
            {
                throw BusinessRulesCode.RegionNotExists.NewBusinessException(regionInfo.Name, StringComparison.InvariantCultureIgnoreCase);
            }

            TrimRegion(regionInfo);

            // Excluding the region's own Id lets it keep its current code while still blocking a
            // code that any other region holds, compared without regard to case.
            if (regionInfo.Code != null && ViewRegions.Exists(r => r.Id != regionDB.Id && r.Code.Equals(regionInfo.Code, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw BusinessRulesCode.RegionExists.NewBusinessException();
            }

            // A null Code leaves the stored code unchanged, whereas NewRegion would generate one.
            regionDB.Code = regionInfo.Code == null ? regionDB.Code : regionInfo.Code;
            regionDB.Name = regionInfo.Name;
            regionDB.Description = regionInfo.Description;

            // These calls add and remove child rows on their own views. Modify then stages the
            // region itself.
            UpdateRegionLocations(regionDB, regionInfo);
            UpdateRegionResponsibles(regionDB, regionInfo);

            ViewRegions.Modify(regionDB);
            return regionDB;
        }

        public IEnumerable<Region> QueryRegion(int pageIndex, int pageSize, ICollection<SortInfo> sortInfo, FilterInfo filterInfo)
        {
            // Sort entries are applied in the order given, and the field names are matched without
            // regard to case. A field other than Name, Code or Id adds no ordering. For example,
            // [code, Name] orders by Code and then by Name. sortInfo must not be null.
            var orderBy = new List<IOrderByExpression<Region>>();
            foreach (var sort in sortInfo)
            {
                if (sort.Field.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderBy.Add(new OrderByExpression<Region, string>(pt => pt.Name, sort.Direction));
                }
                if (sort.Field.Equals("Code", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderBy.Add(new OrderByExpression<Region, string>(pt => pt.Code, sort.Direction));
                }
                if (sort.Field.Equals("Id", StringComparison.InvariantCultureIgnoreCase))
                {
                    orderBy.Add(new OrderByExpression<Region, int>(pt => pt.Id, sort.Direction));
                }
            }
            return ViewRegions.Query(pageIndex, pageSize, orderBy.ToArray(), GetRegionSpecification(filterInfo));
        }

        public IEnumerable<Region> QueryRegion()
        {
            // Returns every region, with no filter or paging.
            return ViewRegions.GetAll();
        }

        public RegionLocation GetRegionLocationByLocationId(int locationId)
        {
            // Returns the first row for that location, or null when the location belongs to no
            // region.
            return ViewRegionLocations.Query(r => r.LocationId == locationId).FirstOrDefault();
        }

        public Region GetRegion(int regionId)
        {
            return ViewRegions.Get(regionId);
        }


        public IEnumerable<Region> GetRegionByLocationId(List<int> locationIds)
        {
            IQueryable<RegionLocation> regionLocations = this.ViewRegionLocations.GetAll();
            IQueryable<Region> regions = this.ViewRegions.GetAll();
            // The join pairs each location row with its region. The filter keeps pairs whose
            // LocationId is in the list, and Distinct collapses repeats. For example, locations 5
            // and 7 that both belong to region 2 yield region 2 once.
            var results = from rl in regionLocations
                          join r in regions on rl.RegionId equals r.Id
                          select new { rl, r };

            return results.Where(h => locationIds.Contains(h.rl.LocationId)).Select(h => h.r).Distinct().ToList();
        }

        public int CountRegion(FilterInfo filterInfo)
        {
            // Uses the same specification as the paged QueryRegion, so the count is the filtered
            // total before paging.
            return ViewRegions.Count(GetRegionSpecification(filterInfo));
        }

        //Funciones privadas
        private static void TrimRegion(RegionDto regionInfo)
        {
            regionInfo.Code = regionInfo.Code == null ? null : regionInfo.Code.Trim();
            regionInfo.Name = regionInfo.Name.Trim();
            // A Description that is empty or only whitespace is stored as null rather than as an
            // empty string.
            regionInfo.Description = string.IsNullOrWhiteSpace(regionInfo.Description) ? null : regionInfo.Description.Trim();
        }
        
        private static Specification<Region> GetRegionSpecification(FilterInfo filterInfo)
        {

            // Starting from TrueSpecification means a null filter, or an unknown Spec name,
            // matches every region. Spec holds one value, so at most one of the three branches
            // applies.
            Specification<Region> specification = new TrueSpecification<Region>();
            if (null != filterInfo)
            {
                if (filterInfo.Spec.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                {
                    specification &= SpecRegionFilterByName(filterInfo.Value);
                }
                if (filterInfo.Spec.Equals("Code", StringComparison.InvariantCultureIgnoreCase))
                {
                    //definiendo el filtro por codigo de config region
                    specification &= SpecRegionFilterByCode(filterInfo.Value);
                }
                if (filterInfo.Spec.Equals("FullSearch", StringComparison.InvariantCultureIgnoreCase))
                {
                    //definiendo el filtro Full Search de config region
                    specification &= SpecRegionFilterFullSearch(filterInfo.Value);
                }

            }

            return specification;
        }

        private static Specification<Region> SpecRegionFilterByName(string value)
        {
            // Lower-casing both sides gives a substring match that ignores case, so "nor" matches
            // "North Zone".
            return new DirectSpecification<Region>(c => c.Name.ToLower().Contains(value.ToLower()));
        }
        private static Specification<Region> SpecRegionFilterByCode(string code)
        {
            return new DirectSpecification<Region>(c => c.Code.Equals(code, StringComparison.InvariantCultureIgnoreCase));
        }
        private static Specification<Region> SpecRegionFilterFullSearch(string value)
        {
            // Matches when the value appears in either Name or Code, ignoring case. For example,
            // "n1" finds a region coded "N1-A" even when its name does not contain "n1".
            Specification<Region> specification = new DirectSpecification<Region>(f => ((f.Name).ToLower().Contains(value.ToLower())));
            specification |= new DirectSpecification<Region>(s => ((s.Code).ToLower().Contains(value.ToLower())));
            return specification;
        }

        private void UpdateRegionLocations(Region region, RegionDto regionInfo)
        {
            List<int> regionLocationRemoveIds = new List<int>();

            // These are the locations the DTO asks for that this region does not have yet.
            List<RegionLocationDto> regionLocationDtoNews = regionInfo.Locations
               .Where(rloc => !region.Locations.Select(lo => lo.LocationId).Contains(rloc.LocationId))
               .ToList();

            foreach (RegionLocationDto regionLocationDtoNew in regionLocationDtoNews)
            {
            // VERIFICA LOS LOCATION QUE SE QUIEREN AGREGAR A UNA REGION PERO QUE YA ...
            // ... SE ENCUENTRAN ACTUALMENTE ASOCIADOS A OTRAS REGIONES
            {
                // Each newly requested location is looked up across all region-location rows. It
                // is not in this region, so any row found belongs to another region and is marked
                // for removal, which moves the location here.
                var locationToRegion = this.ViewRegionLocations.Query(l => l.LocationId == regionLocationDtoNew.LocationId).ToList();
                    regionLocationRemoveIds.AddRange(locationToRegion.Select(regionLocation => regionLocation.Id));            
                }
            }

            // ACTUALIZA ID...LOS LOCATION QUE SE ENCUENTRAN EN LA DB CON LOS ID ENVIADOS DESDE EL SERVICIO
            // SI EL ID ENVIADO NO EXISTE EN LA DB, SE AGREGARA UNA EL ID ENVIADO EN UNA LISTA...
            // ...PARA QUE SEAN REMOVIDO DE LA REGION  
            foreach(var regionLocation in region.Locations)
            {
                // An existing row is kept when the DTO names it by row Id or by LocationId. Its
                // row Id is then written onto the DTO entry, so the Id == 0 test below treats that
                // entry as existing.
                var regionLocationInfo = regionInfo.Locations.FirstOrDefault(
                f => f.Id == regionLocation.Id || f.LocationId == regionLocation.LocationId);
                if (null == regionLocationInfo)
                {
                    regionLocationRemoveIds.Add(regionLocation.Id);
                }
                else
                {
                    regionLocationInfo.Id = regionLocation.Id;
                }
            }

            //AGREGANDO LOS LOCATION QUE SE ENCUENTRAN EN EL SERVICIO...
            // ...PERO QUE NO EXISTEN EN LA DB
            IEnumerable<RegionLocation> newRegionLocations = regionInfo.Locations.Where(f => f.Id == 0)
                .Select(g => RegionAdapter.AdaptToRegionLocation(g)).ToList();

            // Only DTO entries still at Id 0 are added, and an entry whose LocationId the region
            // already has is skipped. Example: the region holds location 10 (row 1) and location
            // 11 (row 2). The DTO sends 11 and 12, both with Id 0, and 12 sits in another region
            // as row 9. Entry 11 takes Id 2, entry 12 is added, and rows 9 and 1 are removed.
            foreach (var loc in from loc in newRegionLocations
                                where !region.Locations.Any(l => l.LocationId == loc.LocationId)
                                select loc)
            {
                loc.RegionId = region.Id;
                NewRegionLocation(loc);                      
            }

            //ELIMINANDO LOS LOCATIONS CON Id EN LA LISTA
            foreach (var id in regionLocationRemoveIds) 
            {            
                // Removals run after the additions. Both are only staged until the caller applies
                // changes.
                RemoveRegionLocation(id);
            }
        
        }



        private void UpdateRegionResponsibles(Region region, RegionDto regionInfo)
        {
            List<int> regionResponsibleRemoveIds = new List<int>();


            // ACTUALIZA ID...LOS RESPONSABLES QUE SE ENCUENTRAN EN LA DB CON LOS ID ENVIADOS DESDE EL SERVICIO
            // SI EL ID ENVIADO NO EXISTE EN LA DB, SE AGREGARA UNA EL ID ENVIADO EN UNA LISTA...
            // ...PARA QUE SEAN REMOVIDOS DE LA REGION  
            foreach (var regionResponsible in region.Responsibles)
            {
                // Responsibles are matched by GroupStaffId only, and no rows are taken from other
                // regions, so one staff group can be responsible in several regions.
                var regionResponsibleInfo = regionInfo.Responsibles.FirstOrDefault(
                f => f.GroupStaffId == regionResponsible.GroupStaffId);
                if (null == regionResponsibleInfo)
                {
                    regionResponsibleRemoveIds.Add(regionResponsible.Id);
                }
                else
                {
                    regionResponsibleInfo.GroupStaffId = regionResponsible.GroupStaffId;
                }
            }


            //AGREGANDO LOS RESPONSABLES QUE SE ENCUENTRAN EN EL SERVICIO...
            // ...PERO QUE NO EXISTEN EN LA DB
            IEnumerable<RegionResponsible> newRegionResponsibles = regionInfo.Responsibles.Where(f => f.Id == 0)
                .Select(g => RegionAdapter.AdaptToRegionResponsible(g)).ToList();

            // A DTO entry with Id 0 whose GroupStaffId the region already has is skipped here.
            // This keeps the region from getting a second row for the same group.
            foreach (var resp in from resp in newRegionResponsibles
                                 where !region.Responsibles.Any(r => r.GroupStaffId == resp.GroupStaffId)
                                 select resp)
            {
                resp.RegionId = region.Id;
                NewRegionResponsible(resp);
            }

            //ELIMINANDO LOS RESPONSABLES CON Id EN LA LISTA
            foreach (var id in regionResponsibleRemoveIds)
            {
                RemoveRegionResponsible(id);
            }

        }

        private void RemoveRegionLocation(int regionLocationId)
        {
            // A row that no longer exists is ignored rather than raising an error.
            RegionLocation regionLocationRemove = ViewRegionLocations.Get(regionLocationId);
            if (null == regionLocationRemove)
            {
                return;
            }
           ViewRegionLocations.Remove(regionLocationRemove);
           return;
        }

        private void NewRegionLocation(RegionLocation regionLocation)
        { 
            ViewRegionLocations.Add(regionLocation);
        }

        private void NewRegionResponsible(RegionResponsible regionResponsible)
        {
            ViewRegionResponsible.Add(regionResponsible);
        }

        private void RemoveRegionResponsible(int regionResponsibleId)
        {
            RegionResponsible regionResponsibleRemove = ViewRegionResponsible.Get(regionResponsibleId);
            if (null == regionResponsibleRemove)
            {
                return;
            }
            ViewRegionResponsible.Remove(regionResponsibleRemove);
            return;
        }
    }
}
