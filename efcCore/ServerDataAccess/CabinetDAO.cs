using System.Collections.Generic;
using efcCore.Data;

namespace efcServerDataAccess
{
    /// <summary>
    /// Cabinets, table Cabinets.
    /// </summary>
    public class CabinetDAO
    {
        public static CabinetDAO Instance { get; internal set; }

        public List<EfcCabinet> GetAllCabinets(GetCabinetsOption option)
        {
            return EfcDatabase.Query("SELECT CabinetID FROM Cabinets ORDER BY CabinetID", r => new EfcCabinet { CabinetID = r.GetInt64(0) });
        }

        /// <summary>
        /// The cabinet's name; null when there is none.
        /// </summary>
        public string GetCabinetName(long cabinetID)
        {
            return EfcDatabase.Scalar("SELECT Name FROM Cabinets WHERE CabinetID = @p0", cabinetID) as string;
        }
    }
}
