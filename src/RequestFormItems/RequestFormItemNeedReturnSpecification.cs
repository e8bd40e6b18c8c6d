/*
 * Selects items that must be returned and have some quantity completed. Num - CompletedNum < Num
 * reduces to CompletedNum > 0, so Num 5 with 2 done matches, while Num 5 with 0 done does not.
 */
using System;
using System.Linq.Expressions;
using Volo.Abp.Specifications;

namespace Jalrinix.SparePartManagement.RequestFormItems
{
    public class RequestFormItemNeedReturnSpecification : Specification<RequestFormItem>
    {
        public RequestFormItemNeedReturnSpecification()
        {
        }

        public override Expression<Func<RequestFormItem, bool>> ToExpression()
        {
            Expression<Func<RequestFormItem, bool>> expression =
                x => x.IsMustReturned.HasValue && x.IsMustReturned.Value == true && x.Num - x.CompletedNum < x.Num;
            return expression;

        }
    }
}
