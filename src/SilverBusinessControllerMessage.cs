/*
 * Holds one message: its text, a category and a number. The defaults are empty strings and zero,
 * and the properties read and write the fields with no checks.
 */
using System.Xml.Serialization;

namespace Silver.BusinessControllers
{
	public class SilverBusinessControllerMessage
	{
		private string message = "";
		private string category = "";
		private int number = 0;

		public SilverBusinessControllerMessage()
		{

		}


		public string Message
		{
			get
			{
				return message;
			}

			set
			{
				message = value;
			}
		}

		public string Category
		{
			get
			{
				return category;
			}

			set
			{
				category = value;
			}
		}

		public int Number
		{
			get
			{
				return number;
			}

			set
			{
				number = value;
			}
		}
	}
}
