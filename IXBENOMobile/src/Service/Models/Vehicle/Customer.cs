/*
 * Contact details of a vehicle's customer: name, email and three phone numbers, all as plain
 * strings.
 */
namespace IXBENO.Mobile.Service.Models.Vehicle
{
	public class Customer
	{
		public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string HomePhone { get; set; }

        public string CellPhone { get; set; }

        public string WorkPhone { get; set; }
    }
}
