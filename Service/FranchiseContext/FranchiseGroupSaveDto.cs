namespace VallaLio.Solution.SmartLoyalty.Service.FranchiseContext
{
    /// <summary>
    /// Data to save a franchise group with the e-mail of its administrator login
    /// </summary>
    public class FranchiseGroupSaveDto : FranchiseGroupDto
    {
        /// <summary>
        /// Adds only the e-mail, and all other fields come from FranchiseGroupDto.
        /// </summary>
        public string Email { get; set; }
    }
}
