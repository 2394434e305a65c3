/*
 * Builds a new projection object from a short code. GetProjType accepts a code only if it is a key
 * of the supplied dictionary. A case-sensitive switch then picks the concrete ProjType class and
 * passes the code and description to its constructor unchanged. The dictionary's values are never
 * read, so it serves only as a list of allowed codes. A code that is not a key, or is a key that
 * no case matches, yields null, and every successful call creates a fresh instance with nothing
 * cached.
 */
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    internal class DataInstance
    {
        /// <summary>
        /// The class has no fields, so one instance can serve any number of GetProjType calls and
        /// no call affects another.
        /// </summary>
        internal DataInstance() { }
        /// <summary>
        /// A null pj_List throws NullReferenceException, and a null projID makes
        /// Dictionary.ContainsKey throw ArgumentNullException. The dictionary gate and the switch
        /// can disagree: ContainsKey uses the dictionary's own comparer, but the switch compares
        /// strings exactly. With a case-insensitive dictionary holding "Merc", the code "merc"
        /// passes the gate, matches no case, and returns null.
        /// </summary>
        internal ProjType GetProjType(string projID, string desc, Dictionary<string, string> pj_List)
        {
            // The null start value is what comes back when the code passes the gate but matches no
            // case label.
            ProjType projType = null;
            // A code that is not a key returns null without reaching the switch, even if a case
            // exists for it.
            if (pj_List.ContainsKey(projID))
            {
                // Labels in a string switch must be unique, so the order of the cases does not
                // change which class is built; "Wintri" sitting among the "Wag" codes, or
                // "Gstmerc" among the "S" codes, has no effect.
                switch (projID)
                {
                    case "Merc":
                        // Each case passes the incoming projID, so the new object's id is exactly
                        // the code the caller gave, for example "Merc" gives a Pj_Merc whose id is
                        // "Merc".
                        projType = new Pj_Merc(projID, desc);
                        break;
                    case "Latlong":
                        // The object keeps "Latlong" as its id although its class is Pj_Longlat,
                        // so a caller that must tell the geographic codes apart should read the id
                        // rather than the runtime type.
                        projType = new Pj_Longlat(projID, desc);
                        break;
                    case "Aea":
                        projType = new Pj_Aea(projID, desc);
                        break;
                    case "Aeqd":
                        projType = new Pj_Aeqd(projID, desc);
                        break;
                    case "Airy":
                        projType = new Pj_Airy(projID, desc);
                        break;
                    case "Aitoff":
                        projType = new Pj_Aitoff(projID, desc);
                        break;
                    case "Alsk":
                        projType = new Pj_Alsk(projID, desc);
                        break;
                    case "Apian":
                        projType = new Pj_Apian(projID, desc);
                        break;
                    case "August":
                        projType = new Pj_August(projID, desc);
                        break;
                    case "Bacon":
                        projType = new Pj_Bacon(projID, desc);
                        break;
                    case "Bipc":
                        projType = new Pj_Bipc(projID, desc);
                        break;
                    case "Boggs":
                        projType = new Pj_Boggs(projID, desc);
                        break;
                    case "Bonne":
                        projType = new Pj_Bonne(projID, desc);
                        break;
                    case "Cass":
                        projType = new Pj_Cass(projID, desc);
                        break;
                    case "Cc":
                        projType = new Pj_Cc(projID, desc);
                        break;
                    case "Cea":
                        projType = new Pj_Cea(projID, desc);
                        break;
                    case "Collg":
                        projType = new Pj_Collg(projID, desc);
                        break;
                    case "Crast":
                        projType = new Pj_Crast(projID, desc);
                        break;
                    case "Denoy":
                        projType = new Pj_Denoy(projID, desc);
                        break;
                    // "Eck1" to "Eck6" are six separate labels, each with its own class; the digit
                    // is part of the exact match, so "Eck" alone returns null.
                    case "Eck1":
                        projType = new Pj_Eck1(projID, desc);
                        break;
                    case "Eck2":
                        projType = new Pj_Eck2(projID, desc);
                        break;
                    case "Eck3":
                        projType = new Pj_Eck3(projID, desc);
                        break;
                    case "Eck4":
                        projType = new Pj_Eck4(projID, desc);
                        break;
                    case "Eck5":
                        projType = new Pj_Eck5(projID, desc);
                        break;
                    case "Eck6":
                        projType = new Pj_Eck6(projID, desc);
                        break;
                    case "Eqc":
                        projType = new Pj_Eqc(projID, desc);
                        break;
                    case "Eqdc":
                        projType = new Pj_Eqdc(projID, desc);
                        break;
                    case "Euler":
                        projType = new Pj_Euler(projID, desc);
                        break;
                    case "Fahey":
                        projType = new Pj_Fahey(projID, desc);
                        break;
                    case "Fouc":
                        projType = new Pj_Fouc(projID, desc);
                        break;
                    // "Fouc" and "Fouc_s" differ only by the suffix yet build different classes,
                    // so removing or adding a suffix changes which class is built.
                    case "Fouc_s":
                        projType = new Pj_Fouc_s(projID, desc);
                        break;
                    case "Gall":
                        projType = new Pj_Gall(projID, desc);
                        break;
                    case "Geocent":
                        // The geocentric code gets no special handling here and is built like any
                        // other entry.
                        projType = new Pj_Geocent(projID, desc);
                        break;
                    case "Geos":
                        projType = new Pj_Geos(projID, desc);
                        break;
                    case "Gins8":
                        projType = new Pj_Gins8(projID, desc);
                        break;
                    case "Gn_sinu":
                        projType = new Pj_Gn_sinu(projID, desc);
                        break;
                    case "Gnom":
                        projType = new Pj_Gnom(projID, desc);
                        break;
                    case "Goode":
                        projType = new Pj_Goode(projID, desc);
                        break;
                    case "Gs48":
                        projType = new Pj_Gs48(projID, desc);
                        break;
                    case "Gs50":
                        projType = new Pj_Gs50(projID, desc);
                        break;
                    case "Hammer":
                        projType = new Pj_Hammer(projID, desc);
                        break;
                    case "Hatano":
                        projType = new Pj_Hatano(projID, desc);
                        break;
                    case "Imw_p":
                        projType = new Pj_Imw_p(projID, desc);
                        break;
                    case "Kav5":
                        projType = new Pj_Kav5(projID, desc);
                        break;
                    case "Kav7":
                        projType = new Pj_Kav7(projID, desc);
                        break;
                    case "Krovak":
                        projType = new Pj_Krovak(projID, desc);
                        break;
                    case "Labrd":
                        projType = new Pj_Labrd(projID, desc);
                        break;
                    case "Laea":
                        projType = new Pj_Laea(projID, desc);
                        break;
                    case "Lagrng":
                        projType = new Pj_Lagrng(projID, desc);
                        break;
                    case "Larr":
                        projType = new Pj_Larr(projID, desc);
                        break;
                    case "Lask":
                        projType = new Pj_Lask(projID, desc);
                        break;
                    // Lonlat, Latlon, Longlat and Latlong are separate codes for the same
                    // geographic pass-through; Lonlat and Latlong build Pj_Longlat.
                    case "Lonlat":
                        // This instance keeps "Lonlat" as its id while sharing the Pj_Longlat
                        // class with "Latlong" and "Longlat".
                        projType = new Pj_Longlat(projID, desc);
                        break;
                    case "Latlon":
                        // "Latlon" is the only one of the four geographic codes that builds its
                        // own class, Pj_Latlon.
                        projType = new Pj_Latlon(projID, desc);
                        break;
                    case "Longlat":
                        projType = new Pj_Longlat(projID, desc);
                        break;
                    case "Lcc":
                        projType = new Pj_Lcc(projID, desc);
                        break;
                    case "Lcca":
                        projType = new Pj_Lcca(projID, desc);
                        break;
                    case "Leac":
                        projType = new Pj_Leac(projID, desc);
                        break;
                    case "Lee_os":
                        projType = new Pj_Lee_os(projID, desc);
                        break;
                    case "Loxim":
                        projType = new Pj_Loxim(projID, desc);
                        break;
                    case "Lsat":
                        projType = new Pj_Lsat(projID, desc);
                        break;
                    case "Mbt_s":
                        projType = new Pj_Mbt_s(projID, desc);
                        break;
                    case "Mbt_fps":
                        // "Mbt_fps" and "Mbtfps" differ only by an underscore but build different
                        // classes, Pj_Mbt_fps and Pj_Mbtfps.
                        projType = new Pj_Mbt_fps(projID, desc);
                        break;
                    case "Mbtfpp":
                        projType = new Pj_Mbtfpp(projID, desc);
                        break;
                    case "Mbtfpq":
                        projType = new Pj_Mbtfpq(projID, desc);
                        break;
                    case "Mbtfps":
                        projType = new Pj_Mbtfps(projID, desc);
                        break;
                    case "Mil_os":
                        projType = new Pj_Mil_os(projID, desc);
                        break;
                    case "Mill":
                        projType = new Pj_Mill(projID, desc);
                        break;
                    case "Moll":
                        projType = new Pj_Moll(projID, desc);
                        break;
                    case "Murd1":
                        projType = new Pj_Murd1(projID, desc);
                        break;
                    case "Murd2":
                        projType = new Pj_Murd2(projID, desc);
                        break;
                    case "Murd3":
                        projType = new Pj_Murd3(projID, desc);
                        break;
                    case "Nell":
                        projType = new Pj_Nell(projID, desc);
                        break;
                    case "Nell_h":
                        projType = new Pj_Nell_h(projID, desc);
                        break;
                    case "Nicol":
                        projType = new Pj_Nicol(projID, desc);
                        break;
                    case "Nsper":
                        projType = new Pj_Nsper(projID, desc);
                        break;
                    case "Nzmg":
                        projType = new Pj_Nzmg(projID, desc);
                        break;
                    case "Ob_tran":
                        projType = new Pj_Ob_tran(projID, desc);
                        break;
                    case "Ocea":
                        projType = new Pj_Ocea(projID, desc);
                        break;
                    case "Oea":
                        projType = new Pj_Oea(projID, desc);
                        break;
                    case "Omerc":
                        projType = new Pj_Omerc(projID, desc);
                        break;
                    case "Ortel":
                        projType = new Pj_Ortel(projID, desc);
                        break;
                    case "Ortho":
                        projType = new Pj_Ortho(projID, desc);
                        break;
                    case "Pconic":
                        projType = new Pj_Pconic(projID, desc);
                        break;
                    case "Poly":
                        projType = new Pj_Poly(projID, desc);
                        break;
                    case "Putp1":
                        projType = new Pj_Putp1(projID, desc);
                        break;
                    case "Putp2":
                        projType = new Pj_Putp2(projID, desc);
                        break;
                    case "Putp3":
                        projType = new Pj_Putp3(projID, desc);
                        break;
                    case "Putp3p":
                        // Each "p" variant, such as "Putp3p", is matched separately from its base
                        // code "Putp3" and gets its own class.
                        projType = new Pj_Putp3p(projID, desc);
                        break;
                    case "Putp4p":
                        projType = new Pj_Putp4p(projID, desc);
                        break;
                    case "Putp5":
                        projType = new Pj_Putp5(projID, desc);
                        break;
                    case "Putp5p":
                        projType = new Pj_Putp5p(projID, desc);
                        break;
                    case "Putp6":
                        projType = new Pj_Putp6(projID, desc);
                        break;
                    case "Putp6p":
                        projType = new Pj_Putp6p(projID, desc);
                        break;
                    case "Rouss":
                        projType = new Pj_Rouss(projID, desc);
                        break;
                    case "Rpoly":
                        projType = new Pj_Rpoly(projID, desc);
                        break;
                    case "Robin":
                        projType = new Pj_Robin(projID, desc);
                        break;
                    case "Sinu":
                        projType = new Pj_Sinu(projID, desc);
                        break;
                    case "Somerc":
                        projType = new Pj_Somerc(projID, desc);
                        break;
                    case "Stere":
                        projType = new Pj_Stere(projID, desc);
                        break;
                    case "Sterea":
                        projType = new Pj_Sterea(projID, desc);
                        break;
                    case "Gstmerc":
                        projType = new Pj_Gstmerc(projID, desc);
                        break;
                    case "Tcc":
                        projType = new Pj_Tcc(projID, desc);
                        break;
                    case "Tcea":
                        projType = new Pj_Tcea(projID, desc);
                        break;
                    case "Tmerc":
                        projType = new Pj_Tmerc(projID, desc);
                        break;
                    case "Tpeqd":
                        projType = new Pj_Tpeqd(projID, desc);
                        break;
                    case "Tpers":
                        projType = new Pj_Tpers(projID, desc);
                        break;
                    case "Tissot":
                        projType = new Pj_Tissot(projID, desc);
                        break;
                    case "Ups":
                        projType = new Pj_Ups(projID, desc);
                        break;
                    case "Urm5":
                        projType = new Pj_Urm5(projID, desc);
                        break;
                    case "Urmfps":
                        projType = new Pj_Urmfps(projID, desc);
                        break;
                    case "Utm":
                        projType = new Pj_Utm(projID, desc);
                        break;
                    case "Vandg":
                        // "Vandg" with no digit is a separate label from "Vandg2" to "Vandg4".
                        projType = new Pj_Vandg(projID, desc);
                        break;
                    case "Vandg2":
                        projType = new Pj_Vandg2(projID, desc);
                        break;
                    case "Vandg3":
                        projType = new Pj_Vandg3(projID, desc);
                        break;
                    case "Vandg4":
                        projType = new Pj_Vandg4(projID, desc);
                        break;
                    case "Vitk1":
                        projType = new Pj_Vitk1(projID, desc);
                        break;
                    case "Wag1":
                        projType = new Pj_Wag1(projID, desc);
                        break;
                    case "Wag2":
                        projType = new Pj_Wag2(projID, desc);
                        break;
                    case "Wag3":
                        projType = new Pj_Wag3(projID, desc);
                        break;
                    case "Wintri":
                        projType = new Pj_Wintri(projID, desc);
                        break;
                    case "Wag4":
                        projType = new Pj_Wag4(projID, desc);
                        break;
                    case "Wag5":
                        projType = new Pj_Wag5(projID, desc);
                        break;
                    case "Wag6":
                        projType = new Pj_Wag6(projID, desc);
                        break;
                    case "Wag7":
                        projType = new Pj_Wag7(projID, desc);
                        break;
                    case "Wink1":
                        projType = new Pj_Wink1(projID, desc);
                        break;
                    case "Wink2":
                        projType = new Pj_Wink2(projID, desc);
                        break;
                }
            }
            // Callers must check for null before using the result, because both a rejected code
            // and an unmatched code come back as null.
            return projType;
        }
    }
}
