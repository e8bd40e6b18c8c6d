/*
 * Payload of the local event that StoreCheckPlan.SetStatus queues, carrying the plan and its
 * status before and after.
 */
namespace Jalrinix.SparePartManagement.StoreChecks
{
    public class StoreCheckPlanStatusChangedEventData
    {
        public StoreCheckPlan Entity { get; set; }
        public StoreCheckPlanStatus OldStatus { get; set; }
        public StoreCheckPlanStatus NewStatus { get; set; }
    }
}
