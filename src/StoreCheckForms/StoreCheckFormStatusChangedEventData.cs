/*
 * Payload queued by SetStatus when a form's status really changes, holding old and new.
 */
namespace Jalrinix.SparePartManagement.StoreCheckForms
{
    public class StoreCheckFormStatusChangedEventData
    {
        public StoreCheckForm Entity { get; set; }

        public StoreCheckFormStatus OldStatus { get; set; }
        public StoreCheckFormStatus NewStatus { get; set; }
    }
}
