/*
 * Holds one phone number split into country code, area code and number, plus a name; it has no
 * logic.
 */
namespace VallaLio.Solution.SmartLoyalty.Service.BaseDto
{
    /// <summary>
    /// Data of a phone
    /// </summary>
    public class PhoneDto
    {
        public int Id { get; set; }
        public string CountryCode { get; set; }
        public string AreaCode { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
    }
}
