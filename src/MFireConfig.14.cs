namespace MELVANIA
{
    using System;

    /// <summary>
    /// The input database: the configuration saved to and read from the input tables
    /// </summary>
    public partial class MFireConfig
    {
        internal void LoadValuesFromVDSFile(string VDSiteFile, EngineeringUnits Output, EngineeringUnits VDSInput, EngineeringUnits VDSOutput)
        {
            throw new NotImplementedException();
        }

        private void SaveControlLine1ValuesDB() { throw new NotImplementedException(); }
        private void SaveAirwayLineDB() { throw new NotImplementedException(); }
        private void SaveJunctionLineDB() { throw new NotImplementedException(); }
        private void SaveAtmosphereJunctionDB() { throw new NotImplementedException(); }
        private void savefansdb() { throw new NotImplementedException(); }
        private void SaveFireLineDB() { throw new NotImplementedException(); }
        private void SaveControlLine2ValuesDB() { throw new NotImplementedException(); }
        private void SaveAverageValuesDB() { throw new NotImplementedException(); }
        private void save_TimeTableEvents1() { throw new NotImplementedException(); }
        private void save_TimeTableEvents2() { throw new NotImplementedException(); }
        private void save_TimeTableEvents3() { throw new NotImplementedException(); }
        private void save_TimeTableEvents4() { throw new NotImplementedException(); }
        private void save_TimeTableEvents5() { throw new NotImplementedException(); }
        private void save_TimeTableEvents6() { throw new NotImplementedException(); }
        private void save_TimeTableEvents7() { throw new NotImplementedException(); }
    }
}
