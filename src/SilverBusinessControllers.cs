/*
 * A list of controllers marked for data binding. GetControllers, the default select method,
 * returns this same list rather than a copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
	[Serializable()]
	[DataObject(true)]
	public class SilverBusinessControllers: List<SilverBusinessController>
	{
		[DataObjectMethod(DataObjectMethodType.Select, true)]
		public List<SilverBusinessController> GetControllers()
		{
			return this;
		}

	}
}
