using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// Data of the staff member who enrolled a customer
    /// </summary>
    public class StaffEnrolledDto : StaffDto
    {
    }
}
