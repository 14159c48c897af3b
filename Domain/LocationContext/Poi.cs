/*
 * A stored location holding Lat and Lng values plus four optional North, East, South and West
 * values.
 */
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.LocationContext
{
    public class Poi : EntityAutoInc
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
        public double? North { get; set; }
        public double? East { get; set; }
        public double? South { get; set; }
        public double? West { get; set; }
    }
}
