/*
 * Plain entry record of public string fields, all null until set. EditDialog keeps sex as "M" or
 * "F" and birthday as yyyy-MM-dd or empty. The parameterless constructor lets XmlSerializer create
 * instances.
 */
namespace Adressbook
{
	public class Person
	{
		public string name, firstName, birthday;
		public string street, zip, city;
		public string phone, mobile, email;
		public string info, sex;

		public Person()
		{
		}

		public Person(string name, string firstName, string birthday,
			string street, string zip, string city, 
			string phone, string mobile, string email, 
			string info, string sex)
		{
			this.name = name;
			this.firstName = firstName;
			this.birthday = birthday;
			this.street = street;
			this.zip = zip;
			this.city = city;
			this.phone = phone;
			this.mobile = mobile;
			this.email = email;
			this.info = info;
			this.sex = sex;
		}
	}
}
