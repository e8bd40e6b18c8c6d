/*
 * Declares an empty public class; the entity operation log rules are set up in the domain module's
 * ConfigureEntityOperation.
 */
using Jalrinix.OperationLogging.Logging.Entities;
using Jalrinix.SparePartManagement.RequestForms;
using Jalrinix.SparePartManagement.StoreCheckForms;
using Jalrinix.Utility.Enums;

namespace Jalrinix.SparePartManagement
{
	public class EntityOperationConfigureHelper
	{
	}
}
