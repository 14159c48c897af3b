namespace VallaLio.Solution.SmartLoyalty.Service.SaleContext
{
    /// <summary>
    /// The gift that a sale earns, if any
    /// </summary>
    public class SaleGiftDto
    {
        /// <summary>
        /// Both gift references are nullable objects.
        /// </summary>
        public string Result { get; set; }
        public GiftDto GiftDto { get; set; }
        public SecondaryGiftDto SecondaryGiftDto { get; set; }
    }
}
