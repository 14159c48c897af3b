/*
 * Child record of a Person, linked through ParentId.
 */
using System;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.PersonContext
{
	///<summary>
	/// Clase de dominio de PersonChild. 
	/// </summary>
	public class PersonChild : EntityAutoInc
	{

		public string Name { get; set;}

	
		public string GenderCode { get; set; }

		public DateTime? BirthDate { get;set; }


		public Guid ParentId { get; set; }
		public Person Parent { get; set; }


		/// <summary>
		/// Age and AgeDate are stored separately from BirthDate. Nothing here computes one from the
		/// other.
		/// </summary>
		public int? Age { get; set; }
		public DateTime? AgeDate { get; set; }




		public PersonChild ()
		{
		}





	}
}
