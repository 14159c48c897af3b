using VallaLio.Solution.SmartLoyalty.Domain.PointsContext;
using System;

namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
	///<summary>
	/// Clase de dominio de Logs. 
	/// </summary>
	public class CustomerPointsLog : PointsLog
	{

		/// <summary>
		/// Log entries tied to a customer; NewCustomerPoints and NewCustomer create them.
		/// </summary>
		public Guid CustomerId{ get; set;}
		public virtual Customer Customer{ get; set;}


	
		public CustomerPointsLog ()
		{
		}
	}

}
