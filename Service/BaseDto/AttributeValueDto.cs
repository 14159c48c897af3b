namespace VallaLio.Solution.SmartLoyalty.Service.BaseDto
{
    /// <summary>
    /// Data of an attribute value; ApplyToUser marks the ones that go to the user's login
    /// </summary>
    public class AttributeValueDto
    {
        public int Id { get; set; }
        /// <summary>
        /// Attributes are keyed by code text, not by a numeric id.
        /// </summary>
        public string AttributeCode { get; set; }
        public string Value { get; set; }
        public bool ApplyToUser { get; set; }
    }
}
