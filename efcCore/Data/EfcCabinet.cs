/*
 * Cabinets known only by their ID, plus the single listing option.
 */
namespace efcCore.Data
{
    public enum GetCabinetsOption
    {
        All
    }

    public class EfcCabinet
    {
        public long CabinetID { get; set; }
    }
}
