using System;
using System.Collections.Generic;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Data.Ordering;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.Domain.Specification;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Domain.LocationContext
{
    internal class LocationService
    {
        private readonly IDataContext context;

        public LocationService(IDataContext context)
        {
            this.context = context;
        }

        private IDataView<Location, int> ViewLocation
        {
            get { return this.context.GetView<Location, int>(); }
        }

        /// <summary>
        /// Copies the address data into the current address, or into a new one when there is none; no data, no address
        /// </summary>
        public Address UpdateOrNewAddress(AddressDto addressInfo, Address address)
        {
            if (addressInfo == null)
                return null;

            address = address ?? new Address();
            address.Street = addressInfo.Street;
            address.StreetNumber = addressInfo.StreetNumber;
            address.Floor = addressInfo.Floor;
            address.Apartment = addressInfo.Apartment;
            address.Neighborhood = addressInfo.Neighborhood;
            address.ZipCode = addressInfo.ZipCode;
            address.LocationId = addressInfo.LocationId;
            return address;
        }

        public IEnumerable<Location> QueryLocation(int pageIndex, int pageSize, ICollection<SortInfo> sortInfo, FilterInfo filterInfo)
        {
            var orderBy = new List<IOrderByExpression<Location>>();
            foreach (var sort in sortInfo)
            {
                if (sort.Field.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                    orderBy.Add(new OrderByExpression<Location, string>(l => l.Name, sort.Direction));
            }

            return ViewLocation.Query(pageIndex, pageSize, orderBy.ToArray(), new TrueSpecification<Location>());
        }
    }
}
