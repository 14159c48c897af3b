using VallaLio.Seed.NLayer.Data;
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

        /// <summary>
        /// Copies the address data into the current address, or into a new one when there is none; no data, no address
        /// </summary>
        public Address UpdateOrNewAddress(AddressDto addressInfo, Address address)
        {
            if (addressInfo == null)
                return null;

            // Id and the Location navigation are left untouched, so an existing address keeps its
            // key. A new Address is not added to the context here.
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
    }
}
