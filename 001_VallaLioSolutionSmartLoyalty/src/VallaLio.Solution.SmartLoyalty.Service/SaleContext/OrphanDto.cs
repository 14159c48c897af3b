namespace VallaLio.Solution.SmartLoyalty.Service.SaleContext
{
    /// <summary>
    /// A sold point-of-sale article that matches no article
    /// </summary>
    public class OrphanDto
    {
    }
}
