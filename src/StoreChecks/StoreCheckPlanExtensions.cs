/*
 * Helper queries on StoreCheckPlan: computing a job's end time from a base time plus the plan's
 * period, and tests of its type and status. IsOnTime returns true for PlanType Single, not for
 * OnTime, and StoreCheckPlanManager relies on that to create jobs at publish only for single-run
 * plans.
 */
using System;
using Jalrinix.SparePartManagement.StoreCheckJobs;
using JetBrains.Annotations;

namespace Jalrinix.SparePartManagement.StoreChecks
{
    public static class StoreCheckPlanExtensions
    {
        /// <summary>
        /// 计算任务截止时间，在基点时间上加上单次任务持续的天数和小时数
        /// </summary>
        /// <param name="storeCheckPlan"></param>
        /// <param name="beginTime">当传入此参数时候以此为任务截止时间的基点，否则以<see cref="StoreCheckPlan.DateBegin"/>为基点</param>
        /// <returns>任务截止时间</returns>
        public static DateTime GetEndTime(this StoreCheckPlan storeCheckPlan, DateTime? beginTime = null)
        {
            // Without a base time the plan's own DateBegin is used.
            if (!beginTime.HasValue)
            {
                beginTime = storeCheckPlan.DateBegin;
            }
            var result = beginTime.Value;
            // Non-positive periods are skipped rather than subtracted. For example, a base of day
            // 1 08:00 with PeriodDay 2 and PeriodHour 6 gives day 3 14:00; with both at 0 the end
            // equals the base.
            if (storeCheckPlan.PeriodDay > 0)
            {
                result = result.AddDays(storeCheckPlan.PeriodDay);
            }
            if (storeCheckPlan.PeriodHour > 0)
            {
                result = result.AddHours(storeCheckPlan.PeriodHour);
            }

            return result;
        }
        /// <summary>
        /// 该盘点计划是否是单次盘点计划
        /// </summary>
        /// <param name="storeCheckPlan"></param>
        /// <returns></returns>
        public static bool IsOnTime(this StoreCheckPlan storeCheckPlan)
        {
            // Compares with Single, so a plan of type OnTime returns false here.
            return storeCheckPlan.PlanType == StoreCheckPlanType.Single;
        }
        /// <summary>
        /// 该盘点计划是否进行中
        /// </summary>
        /// <param name="storeCheckPlan"></param>
        /// <returns></returns>
        public static bool IsRunning(this StoreCheckPlan storeCheckPlan)
        {
            return storeCheckPlan.Status == StoreCheckPlanStatus.Runing;
        }
        /// <summary>
        /// 该盘点计划是否已暂停
        /// </summary>
        /// <param name="storeCheckPlan"></param>
        /// <returns></returns>
        public static bool IsStoped(this StoreCheckPlan storeCheckPlan)
        {
            return storeCheckPlan.Status == StoreCheckPlanStatus.Stop;
        }
        /// <summary>
        /// 获取该盘点计划是否已经完成
        /// </summary>
        /// <param name="storeCheckPlan"></param>
        /// <returns></returns>
        public static bool IsCompleted(this StoreCheckPlan storeCheckPlan)
        {
            return storeCheckPlan.Status == StoreCheckPlanStatus.Completed;
        }
        /// <summary>
        /// 该盘点计划是否待发布
        /// </summary>
        /// <param name="storeCheckPlan"></param>
        /// <returns></returns>
        public static bool IsPending(this StoreCheckPlan storeCheckPlan)
        {
            return storeCheckPlan.Status == StoreCheckPlanStatus.Pendding;
        }
    }
}
