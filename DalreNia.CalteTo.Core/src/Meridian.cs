/*
 * Resolves the prime meridian named by the "pm" argument. A key found in meridiansList is used
 * directly. Otherwise an id that ComFunc.Dmstor turns into a non-zero value, or one starting with
 * '0', becomes a new ProjectionMeridians with the id as both arguments. Without "pm", or when
 * neither case holds, Meri stays null.
 */
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    internal class Meridian
    {
        private ProjectionMeridians meridian;
        private Dictionary<string, ProjectionMeridians> meridiansList;

        internal Meridian(Dictionary<string, string> args, Dictionary<string, ProjectionMeridians> meridiansList, ref int pj_Error)
        {
            this.meridiansList = meridiansList;

            string meridiaID = GetMeridianID(args);
            if (string.IsNullOrEmpty(meridiaID))
                meridian = null;

            else
                _InitMeridian(meridiaID, ref pj_Error);
        }

        private static string GetMeridianID(Dictionary<string, string> args)
        {
            string meridiaID = "";
            if (args.ContainsKey("pm"))
            {
                meridiaID = args["pm"];
            }
            return meridiaID;
        }
    
        private void _InitMeridian(string id, ref int pj_Error)
        {
            if (meridiansList.ContainsKey(id))
            {
                ProjectionMeridians m = meridiansList[id];
                meridian = m;
            }

            // Dmstor runs even for ids already found, so it can still set pj_Error.
            double dmstor = ComFunc.Dmstor(id,ref pj_Error);
            if (!meridiansList.ContainsKey(id) && (0 != dmstor || id.ToCharArray()[0] == '0'))
            {
                meridian = new ProjectionMeridians(id, id);
            }
        }

        internal ProjectionMeridians Meri
        {
            get { return meridian; }
        }
    }
}
