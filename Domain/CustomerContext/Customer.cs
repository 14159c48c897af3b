/*
 * Persistence model of a loyalty-program customer, linking its person, enrolling staff,
 * registering branch office, cards, notifications, points log, exchanges, sales, promotions and
 * chances. Two read-only properties are computed from loaded collections: the active card and the
 * points balance. Both return an empty result when their collection is null instead of throwing.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Solution.SmartLoyalty.Domain.CardContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.PersonContext;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeContext;
using VallaLio.Solution.SmartLoyalty.Domain.PointsContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
	///<summary>
	/// Clase de dominio de Customer. 
	/// </summary>
	public class Customer: EntityGuid
	{

		public DateTime FormDate{ get; set;}
		/// <summary>
		/// The foreign key named here is the property Id, so the customer's own Id is also the key
		/// of its Person, and the two rows share one key value.
		/// </summary>
		[ForeignKey("Id")]
		public virtual Person Person { get; set; }
		public DateTimeOffset CreatedDate { get; set; }
		public Guid UserId { get; set; }
		public Guid ? EnrolledId { get; set; }
		public virtual StaffContext.Staff Enrolled { get; set; }

		public virtual ICollection<ExchangeContext.Exchange> Exchanges{ get; set;}
		public virtual ICollection<CustomerCard> Cards { get; set;}
		public virtual ICollection<CustomerNotification> Notifications { get; set;}
		public virtual ICollection<CustomerPointsLog> PointsLog { get; set;}

		public Guid RegisterById{ get; set;}
		public virtual BranchOffice RegisterBy{ get; set;}
		public DateTimeOffset ? DeativatedDate { get; set;}
		public string DeativateNote{ get; set;}
		public virtual ICollection<SaleContext.Sale> Sales{ get; set;}

		public DateTimeOffset? ArchivedForm { get; set;}

		public bool  NonMandatoryData{ get; set;}

		public virtual ICollection<CustomerPromotion> CustomerPromotions {get; set;}
		public virtual ICollection<CustomerChance> CustomerChances {get; set;}
		public virtual SecondaryGift SecondaryGift { get; set;} 




		/// <summary>
		/// Returns the first entry whose Card has no DeactivatedDate, in collection order. It
		/// returns null when Cards is null or every card is deactivated. Each entry's Card must be
		/// loaded to be read.
		/// </summary>
		public CustomerCard ActiveCard 
		{
			get 
			{
				if (Cards != null)
					return Cards.FirstOrDefault (c => !c.Card.DeactivatedDate.HasValue);
				return null;
			}
		}


	
		/// <summary>
		/// The balance is the sum of every log entry's Points. For example, +100 and -30 give 70.
		/// It is 0 when PointsLog is null, and LINQ's int Sum throws OverflowException on overflow.
		/// </summary>
		public int Points
		{
			get 	
			{
				if (PointsLog != null)
					return PointsLog.Sum(r => r.Points);
				return 0;
			}
		}


	
		public Customer ()
		{
		}
	}

}
