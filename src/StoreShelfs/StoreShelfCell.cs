/*
 * Plain holder of a shelf cell's name, description and code and of its column, row and layer
 * position, with no validation or behavior.
 */
namespace Jalrinix.SparePartManagement.StoreShelfs
{
    public class StoreShelfCell
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public int Column { get; set; }
        public int Row { get; set; }
        public int Layer { get; set; }

        public StoreShelfCell()
        {
        }
    }
}
