using System;
using VallaLio.Solution.SmartLoyalty.Domain.AttributeValueContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.PersonContext
{
	///<summary>
	/// Clase de dominio de PersonAttributeValue. 
	/// </summary>
	public class PersonAttributeValue : AttributeValue
	{

		/// <summary>
		/// Links this value to one person by the person's Guid key.
		/// </summary>
		public Guid PersonId { get; set; }






		public PersonAttributeValue ()
		{
		}
	}
}
