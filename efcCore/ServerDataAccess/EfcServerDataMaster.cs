namespace efcServerDataAccess
{
    public static class EfcServerDataMaster
    {
        /// <summary>
        /// Brings the database up to the shipped schema and creates the data access objects.
        /// </summary>
        public static void InitializeDAOInstances()
        {
            EfcDatabase.CreateSchema();
            FtsQueue.Instance = new FtsQueue();
            DocDAO.Instance = new DocDAO();
            CabinetDAO.Instance = new CabinetDAO();
        }
    }
}
