/*
 * Wraps the Person an event is about, read-only after construction.
 */
namespace CbModel
{
	public class PersonEventArgs
	{
		private Person person;

		public PersonEventArgs(Person person)
		{
			this.person = person;
		}

		public Person Person
		{
			get
			{
				return person;
			}
		}
	}
	
}
