/*
 * Pairs a fully qualified name with a key value of any type, with a plain list type for collecting
 * several such pairs.
 */
using System.Collections.Generic;

namespace Silver.BusinessControllers
{
    public class BusinessControllerGeneratedKeySet
    {
        private object keyValue;
        /// <summary>
        /// Starts as an empty string, so an instance made with the parameterless constructor has an
        /// empty name and a null Value.
        /// </summary>
        private string fullyQualifiedName = "";

        public BusinessControllerGeneratedKeySet()
		{
		}
        public BusinessControllerGeneratedKeySet(string fullyQualifiedName, object keyValue)
        {
            this.fullyQualifiedName = fullyQualifiedName;
            this.keyValue = keyValue;
        }

        public string FullyQualifiedName
        {
            get { return fullyQualifiedName; }
            set { fullyQualifiedName = value; }
        }
        public object Value
        {
            get { return keyValue; }
            set { keyValue = value; }
        }
    }

    public class BusinessControllerGeneratedKeySets : List<BusinessControllerGeneratedKeySet>
    {
		public BusinessControllerGeneratedKeySets()
		{
		}
	}
}
