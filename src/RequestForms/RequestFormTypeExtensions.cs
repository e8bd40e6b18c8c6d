/*
 * Converts request form values into the record types that business links use.
 */
using Jalrinix.SparePartManagement.BusinessLinking;

namespace Jalrinix.SparePartManagement.RequestForms
{
    /// <summary>
    /// Maps request form types to the record types used by business links.
    /// </summary>
    public static class RequestFormTypeExtensions
    {
        public static BusinessLinkBusinessType ToBusinessLinkType(this RequestFormType formType)
        {
            // Every form type, whichever value, links as a request form.
            return BusinessLinkBusinessType.RequestForm;
        }

        public static BusinessLinkBusinessType ToBusinessLinkType(this RequestFormBusinessType businessType)
        {
            // Only WorkOrder has a counterpart; every other business type falls to None.
            return businessType switch
            {
                RequestFormBusinessType.WorkOrder => BusinessLinkBusinessType.WorkOrder,
                _ => BusinessLinkBusinessType.None
            };
        }
    }
}
