/*
 * Public entry point: creates an empty buffer and returns the English text decoded from one METAR
 * report.
 */
using System.Text;

namespace DalreNia.CalteTo.Core
{
    internal static partial class NoaaMetarDecoder
    {
        public static string DecodeMetar(string metarText)
        {
            var outputText = new StringBuilder();

            return Metar_decode(metarText, outputText);
        }
    }
}
