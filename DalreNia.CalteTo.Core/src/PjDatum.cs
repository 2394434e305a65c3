/*
 * Looks up the optional "datum" argument in the supplied ProjectionDatums table and exposes the
 * match through Datum, which is null when the argument is missing or empty.
 */
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    class PjDatum
    {
        ProjectionDatums datums;
        Dictionary<string, ProjectionDatums> pj_Datums_List;
        internal PjDatum(Dictionary<string, string> args, Dictionary<string, ProjectionDatums> pj_Datums_List)
        {
            this.pj_Datums_List = pj_Datums_List;
            string datumID = GetDatumID(args);
            if (string.IsNullOrEmpty(datumID)) datums = null;
            else
            {
                _InitDatum(datumID);
            }
        }
        string GetDatumID(Dictionary<string, string> args)
        {
            string datumID = "";
            if (args.ContainsKey("datum")) datumID = args["datum"];
            return datumID;
        }
        void _InitDatum(string datumID)
        {
            // An id that is not in the table makes the dictionary indexer throw
            // KeyNotFoundException, so the constructor fails instead of leaving Datum null.
            datums = pj_Datums_List[datumID];
        }
        internal ProjectionDatums Datum { get { return datums; } }
    }
}
