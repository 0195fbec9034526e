/*
 * A user preference value with its boolean and string forms, the preference it belongs to and that
 * preference's code and description, all set together by the constructor and writable afterwards.
 */
using System;
using Silver.BusinessEntities;
using Silver.Core;
namespace Silver.BusinessControllers
{
	public class SilverUserPreference
	{
        public SilverUserPreference(System.Guid userPreferenceID, bool booleanValue, string stringValue, System.Guid preferenceID, string code, string description)
        {
            UserPreferenceID = userPreferenceID;
            BooleanValue = booleanValue;
            StringValue = stringValue;
            PreferenceID = preferenceID;
            Code = code;
            Description = description;
        }
        public System.Guid UserPreferenceID { get; set; }
        public bool BooleanValue { get; set; }
        public string StringValue { get; set; }
        public System.Guid PreferenceID { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
	}
}
