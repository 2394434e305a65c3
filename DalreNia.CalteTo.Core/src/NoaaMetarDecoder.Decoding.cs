/*
 * Turns a raw METAR or SPECI weather report into readable English lines appended to a
 * caller-supplied StringBuilder. Metar_decode turns line breaks into spaces, cuts the text at the
 * first '=', splits it on spaces, consumes the fixed header tokens in order, and then passes each
 * remaining token, upper-cased, to Decode_token. Decode_token handles one token at a time by
 * testing exact strings and regular expressions in a fixed order, and the first test that matches
 * decides the text written. The buffer is the only shared state, so phrases such as wind shear or
 * forecast time groups are built across successive calls that leave out their own line breaks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DalreNia.CalteTo.Core
{
    internal static partial class NoaaMetarDecoder
    {
        /// <summary>
        /// Every piece of decoded text goes through this single append point. It adds no
        /// separators, so each caller supplies its own spaces and trailing newline, and text from
        /// consecutive tokens can share one output line.
        /// </summary>
        private static void Add_output(string text, StringBuilder resultStrBuffer)
        {
            resultStrBuffer.Append(text);
        }

        /// <summary>
        /// True only for the ASCII digits 0 to 9. Unlike char.IsDigit, it rejects digits from other
        /// Unicode scripts, so the header time check accepts plain ASCII only.
        /// </summary>
        private static bool Is_num_digit(char ch)
        {
            return ch == '0' || ch == '1' || ch == '2' || ch == '3' || ch == '4' || ch == '5' || ch == '6' || ch == '7' || ch == '8' || ch == '9';
        }

        /// <summary>
        /// True only for the ASCII uppercase letters A to Z; lowercase and accented letters return
        /// false.
        /// </summary>
        private static bool Is_alphabetic_char(char ch)
        {
            return (ch >= 'A') && (ch <= 'Z');
        }

        /// <summary>
        /// Writes the meaning of one upper-cased report token to the buffer. The checks form one
        /// long else-if chain in which the earliest matching test wins, so order matters where
        /// patterns overlap; a token that matches nothing writes nothing. Captures are read by
        /// group number: index 0 is the whole match, and an optional group that did not match gives
        /// an empty string.
        /// </summary>
        private static void Decode_token(string token, StringBuilder resultStrBuffer)
        {
            // This test comes before the general wind pattern because that pattern would also
            // accept 00000KT and print it as direction 000 at speed 0 knots instead of calm.
            if (token == "00000KT")
            {
                Add_output("Calm wind\n", resultStrBuffer);
            }
            else
            {
                // The direction is three digits or VRB, the speed is two or three digits, an
                // optional G-prefixed gust follows, and then the unit. Example: 24015G25KT gives
                // the groups 240, 15, G25 and KT.
                var getWindReg = new Regex("^(\\d{3}|VRB)(\\d{2,3})(G\\d{2,3})?(KT|MPS|KMH)$");
                if (getWindReg.IsMatch(token))
                {
                    // Flattens the match's groups into a string array so captures can be read by
                    // index; every structured token below is unpacked the same way.
                    var wind = ((IEnumerable<string>)from Group g in getWindReg.Match(token).Groups
                                                     select g.Value).ToArray<string>();
                    var unit = wind[4];
                    Add_output("Wind: ", resultStrBuffer);
                    if (wind[1] == "VRB")
                        Add_output(" Variable in direction", resultStrBuffer);
                    else
                        Add_output(" True direction = " + wind[1] + " degrees", resultStrBuffer);
                    // The regex guarantees that only digits reach Int32.Parse, and parsing drops
                    // leading zeros, so a speed of 05 prints as 5. The unit word follows here and
                    // is repeated after the gust value.
                    Add_output(", Speed: " + Int32.Parse(wind[2], System.Globalization.CultureInfo.InvariantCulture), resultStrBuffer);
                    if (unit == "KT")
                    {
                        Add_output(" knots", resultStrBuffer);
                    }
                    else if (unit == "KMH")
                    {
                        Add_output(" km/h", resultStrBuffer);
                    }
                    else if (unit == "MPS")
                    {
                        Add_output(" m/s", resultStrBuffer);
                    }
                    #region for speed gusts

                    // An absent gust group yields an empty Value, so the inner test is what skips
                    // the gust text. For G25 the text from index 1 on, 25, is parsed and printed
                    // with the same unit as the mean speed.
                    if (wind[3] != null)
                    {
                        if (wind[3] != "")
                        {
                            Add_output(", with Gusts of maximum speed " + Int32.Parse(wind[3].SubStringForJS(1, wind[3].Length), System.Globalization.CultureInfo.InvariantCulture), resultStrBuffer);
                            if (unit == "KT")
                            {
                                Add_output(" knots", resultStrBuffer);
                            }
                            else if (unit == "KMH")
                            {
                                Add_output(" km/h", resultStrBuffer);
                            }
                            else if (unit == "MPS")
                            {
                                Add_output(" m/s", resultStrBuffer);
                            }
                        }
                    }

                    #endregion

                    // Ends the wind line. For 24015G25KT the whole line reads: Wind:  True
                    // direction = 240 degrees, Speed: 15 knots, with Gusts of maximum speed 25
                    // knots.
                    Add_output("\n", resultStrBuffer);
                }
                else
                {
                    // Matches a direction range such as 180V240: two three-digit bearings with a V
                    // at index 3, so a matching token is always exactly seven characters long.
                    var getVariableWindReg = new Regex("^(\\d{3})V(\\d{3})$");

                    if (getVariableWindReg.IsMatch(token))
                    {
                        // The bearings are copied from the token without parsing, so leading zeros
                        // remain and no unit word is added.
                        Add_output("Wind direction is variable between " + token.SubStringForJS(0, 3) + " and " + token.SubStringForJS(4, 3) + "\n", resultStrBuffer);
                    }
                    else
                    {
                        // Four-digit visibility in metres, optionally followed by N or S and then
                        // by E or W, for example 0800NE.
                        var getVisibilityWithDirectionReg = new Regex("^(\\d{4})(N|S)?(E|W)?$");

                        if (getVisibilityWithDirectionReg.IsMatch(token))
                        {
                            var visibilityWithDirection = ((IEnumerable<string>)from Group g in getVisibilityWithDirectionReg.Match(token).Groups
                                                                                 select g.Value).ToArray<string>();
                            Add_output("Visibility: ", resultStrBuffer);
                            // 9999 and 0000 are fixed codes. Any other value is parsed, so 0800
                            // prints as 800 m.
                            if (visibilityWithDirection[1] == "9999")
                                Add_output("10 km or more", resultStrBuffer);
                            else if (visibilityWithDirection[1] == "0000")
                                Add_output("less than 50 m", resultStrBuffer);
                            else
                                Add_output(Int32.Parse(visibilityWithDirection[1], System.Globalization.CultureInfo.InvariantCulture) + " m", resultStrBuffer);
                            // Joins the two optional letters in order, so every combination the
                            // pattern allows (N, S, E, W, NE, NW, SE, SW) has a branch below.
                            // 0800NE ends up as: Visibility: 800 m direction North East.
                            var tibDirection = "";
                            if (!string.IsNullOrEmpty(visibilityWithDirection[2]))
                            {
                                tibDirection += visibilityWithDirection[2];
                            };
                            if (!string.IsNullOrEmpty(visibilityWithDirection[3]))
                            {
                                tibDirection += visibilityWithDirection[3];
                            };
                            if (tibDirection != "")
                            {
                                Add_output(" direction ", resultStrBuffer);
                                if (tibDirection == "N")
                                    Add_output("North", resultStrBuffer);
                                else if (tibDirection == "NE")
                                    Add_output("North East", resultStrBuffer);
                                else if (tibDirection == "E")
                                    Add_output("East", resultStrBuffer);
                                else if (tibDirection == "SE")
                                    Add_output("South East", resultStrBuffer);
                                else if (tibDirection == "S")
                                    Add_output("South", resultStrBuffer);
                                else if (tibDirection == "SW")
                                    Add_output("South West", resultStrBuffer);
                                else if (tibDirection == "W")
                                    Add_output("West", resultStrBuffer);
                                else if (tibDirection == "NW")
                                    Add_output("North West", resultStrBuffer);
                            }



                            Add_output("\n", resultStrBuffer);
                        }
                        else
                        {
                        // This test stands outside the else-if chain below, so an SM token is
                        // still tested against every later pattern; values such as 10SM match none
                        // of them and add nothing more.
                        if (new Regex("(SM)$").IsMatch(token))
                        {
                            Add_output("Visibility: ", resultStrBuffer);
                            // Splitting on S leaves the number before SM as the first piece, so
                            // 10SM prints 10 and 1/2SM prints 1/2, each followed by Statute Miles.
                            var setToken = token.Split(new char[] { 'S' });
                            Add_output(setToken[0], resultStrBuffer);
                            Add_output(" Statute Miles\n", resultStrBuffer);
                        }
                        // The pattern is unanchored, so a Q followed by three or four digits
                        // anywhere in the token takes this branch. The digits after the Q are
                        // converted with ParseForJS and printed in hPa.
                        if (new Regex("Q\\d{3,4}").IsMatch(token))
                        {
                            Add_output("QNH (Sea-level pressure): ", resultStrBuffer);
                            Add_output(token.SubStringForJS(1, 4).ParseForJS() + " hPa", resultStrBuffer);
                            Add_output("\n", resultStrBuffer);
                        }
                        else if (new Regex("A\\d{4}").IsMatch(token))
                        {
                            // Also unanchored: an A followed by four digits anywhere in the token
                            // is read as an altimeter setting in inches of mercury. It is printed
                            // as the first two digits after the A, a decimal point, and the
                            // remaining digits.
                            Add_output("QNH: ", resultStrBuffer);
                            Add_output(token.SubStringForJS(1, 2) + "." + token.SubStringForJS(3, 4) + " inHg", resultStrBuffer);
                            Add_output("\n", resultStrBuffer);
                        }
                        else if (new Regex("^R(\\d{2})(R|C|L)?\\/(M|P)?(\\d{4})(V\\d{4})?(U|D|N)?$").IsMatch(token))
                        {
                            // Runway visual range: R, a two-digit runway, an optional L/C/R, a
                            // slash, an optional M (printed as less than) or P (more than), four
                            // digits in metres, an optional V plus a maximum, and an optional
                            // U/D/N trend. Example: R24L/P1500U.
                            var runWayRVRReportReg = new Regex("^R(\\d{2})(R|C|L)?\\/(M|P)?(\\d{4})(V\\d{4})?(U|D|N)?$");
                            var runWayRVRReport = ((IEnumerable<string>)from Group g in runWayRVRReportReg.Match(token).Groups
                                                                         select g.Value).ToArray<string>();
                            Add_output("Runway ", resultStrBuffer);
                            Add_output(runWayRVRReport[1], resultStrBuffer);
                            // The side letter is optional; an empty group adds nothing after the
                            // runway number.
                            if (!string.IsNullOrEmpty(runWayRVRReport[2]))
                            {
                                if (runWayRVRReport[2] == "L")
                                    Add_output(" Left", resultStrBuffer);
                                else if (runWayRVRReport[2] == "R")
                                    Add_output(" Right", resultStrBuffer);
                                else if (runWayRVRReport[2] == "C")
                                    Add_output(" Central", resultStrBuffer);
                            }

                            Add_output(", touchdown zone visual range is ", resultStrBuffer);

                            // A V group makes the value a range, and the P or M prefix then
                            // applies only to the minimum. R24/0800V1200 prints: variable from a
                            // minimum of 0800 meters until a maximum of 1200 meters. The digits
                            // are printed unparsed, so leading zeros stay, and the V is dropped by
                            // taking the group from index 1.
                            if (!string.IsNullOrEmpty(runWayRVRReport[5]))
                            {
                                Add_output("variable from a minimum of ", resultStrBuffer);
                                if (runWayRVRReport[3] == "P")
                                    Add_output("more than ", resultStrBuffer);
                                else if (runWayRVRReport[3] == "M")
                                    Add_output("less than ", resultStrBuffer);
                                Add_output(runWayRVRReport[4], resultStrBuffer);
                                Add_output(" meters", resultStrBuffer);
                                Add_output(" until a maximum of " + runWayRVRReport[5].SubStringForJS(1, runWayRVRReport[5].Length) + " meters", resultStrBuffer);
                            }
                            else
                            {
                                // Single-value form: R24L/P1500 prints Runway 24 Left, touchdown
                                // zone visual range is more than 1500 meters.
                                if (!string.IsNullOrEmpty(runWayRVRReport[4]))
                                {
                                    if (runWayRVRReport[3] == "P")
                                        Add_output("more than ", resultStrBuffer);
                                    else if (runWayRVRReport[3] == "M")
                                        Add_output("less than ", resultStrBuffer);
                                    Add_output(runWayRVRReport[4], resultStrBuffer);
                                    Add_output(" meters", resultStrBuffer);
                                }

                            }

                            // Trend letter: U adds "and increasing" and D adds "and decreasing";
                            // N, or no letter at all, adds nothing.
                            if (runWayRVRReport.Length > 5)
                            {
                                if (!string.IsNullOrEmpty(runWayRVRReport[6]))
                                {
                                    if (runWayRVRReport[6] == "U")
                                        Add_output(", and increasing", resultStrBuffer);
                                    else if (runWayRVRReport[6] == "D")
                                        Add_output(", and decreasing", resultStrBuffer);
                                }
                            }
                            Add_output("\n", resultStrBuffer);



                        }

                        else if (token == "CAVOK")
                        {
                            // Exact keywords such as CAVOK and NOSIG are compared after
                            // Metar_decode has upper-cased the token, so lowercase input still
                            // reaches them.
                            Add_output(
                                "CAVOK conditions: Visibility 10 km or more,\n" +
                                "    no cloud below 5.000f feet or below the MSA (whichever is greater), \n" +
                                "    no cumulonimbus, and no significant weather fenomena in\n" +
                                "    the aerodrome or its vicinity\n",
                                resultStrBuffer);
                            }
                        else if (token == "NOSIG")
                        {
                            Add_output(
                                "No significant changes expected in the near future\n",
                                resultStrBuffer);
                        }
                        else if (new Regex("^(\\-|\\+)?(VC)?(MI|BC|BL|SH|TS|FZ|PR)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS|BR|FG|FU|VA|DU|SA|HZ|PO|SQ|FC|SS|DS)$").IsMatch(token))
                        {
                            Add_output("Weather: ", resultStrBuffer);
                            // Present weather: an optional intensity - or +, an optional VC, an
                            // optional descriptor, up to four precipitation codes, and then one
                            // required final code that can also be an obscuration or another
                            // phenomenon. Because the final group is required, -RA matches with RA
                            // in the last group and prints Light Rain.
                            var weatherNowReg = new Regex("^(\\-|\\+)?(VC)?(MI|BC|BL|SH|TS|FZ|PR)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS|BR|FG|FU|VA|DU|SA|HZ|PO|SQ|FC|SS|DS)$");
                            var weatherNow = ((IEnumerable<string>)from Group g in weatherNowReg.Match(token).Groups
                                                                         select g.Value).ToArray<string>();

                            // Walks the groups in pattern order and prints a word for each
                            // non-empty one. Empty groups match no branch, so the words follow the
                            // token's own order: +TSRA gives Strong Thunderstorms Rain.
                            for (int i = 1; i < weatherNow.Length; i++)
                            {
                                if (weatherNow[i] == "-")
                                    Add_output("Light ", resultStrBuffer);
                                if (weatherNow[i] == "+")
                                    Add_output("Strong ", resultStrBuffer);
                                if (weatherNow[i] == "VC")
                                    Add_output("In the vicinity, ", resultStrBuffer);
                                if (weatherNow[i] == "MI")
                                    Add_output("Shallow ", resultStrBuffer);
                                if (weatherNow[i] == "BC")
                                    Add_output("Patches of ", resultStrBuffer);
                                if (weatherNow[i] == "SH")
                                    Add_output("Showers of ", resultStrBuffer);
                                if (weatherNow[i] == "TS")
                                    Add_output("Thunderstorms ", resultStrBuffer);
                                if (weatherNow[i] == "FZ")
                                    Add_output("Freezing (or super-cooled) ", resultStrBuffer);
                                if (weatherNow[i] == "PR")
                                    Add_output("Partial ", resultStrBuffer);
                                if (weatherNow[i] == "DZ")
                                    Add_output("Drizzle ", resultStrBuffer);
                                if (weatherNow[i] == "RA")
                                    Add_output("Rain ", resultStrBuffer);
                                if (weatherNow[i] == "SN")
                                    Add_output("Snow ", resultStrBuffer);
                                if (weatherNow[i] == "SG")
                                    Add_output("Snow grains ", resultStrBuffer);
                                if (weatherNow[i] == "IC")
                                    Add_output("Ice Crystals ", resultStrBuffer);
                                if (weatherNow[i] == "PL")
                                    Add_output("Ice Pellets ", resultStrBuffer);
                                if (weatherNow[i] == "GR")
                                    Add_output("Hail ", resultStrBuffer);
                                if (weatherNow[i] == "GS")
                                    Add_output("Small hail (< 5 mm diameter) and/or snow pellets ", resultStrBuffer);
                                if (weatherNow[i] == "BR")
                                    Add_output("Mist ", resultStrBuffer);
                                if (weatherNow[i] == "FG")
                                    Add_output("Fog ", resultStrBuffer);
                                if (weatherNow[i] == "FU")
                                    Add_output("Smoke ", resultStrBuffer);
                                if (weatherNow[i] == "VA")
                                    Add_output("Volcanic Ash ", resultStrBuffer);
                                if (weatherNow[i] == "DU")
                                    Add_output("Widespread dust ", resultStrBuffer);
                                if (weatherNow[i] == "SA")
                                    Add_output("Sand ", resultStrBuffer);
                                if (weatherNow[i] == "HZ")
                                    Add_output("Haze ", resultStrBuffer);
                                if (weatherNow[i] == "PO")
                                    Add_output("Dust/Sand whirls ", resultStrBuffer);
                                if (weatherNow[i] == "SQ")
                                    Add_output("Squall ", resultStrBuffer);
                                if (weatherNow[i] == "FC")
                                    Add_output("Funnel clouds ", resultStrBuffer);
                                if (weatherNow[i] == "SS")
                                    Add_output("Sandstorm ", resultStrBuffer);
                                if (weatherNow[i] == "DS")
                                    Add_output("Duststorm ", resultStrBuffer);
                            }
                            Add_output("\n", resultStrBuffer);
                        }
                        else if (new Regex("^RE(\\-|\\+)?(VC)?(MI|BC|BL|SH|TS|FZ|PR)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS|BR|FG|FU|VA|DU|SA|HZ|PO|SQ|FC|SS|DS)?$").IsMatch(token))
                        {
                            Add_output("Since the previous observation (but not at present), the following\nmeteorological phenomena were observed: ", resultStrBuffer);

                            // Recent weather uses the same groups behind an RE prefix, but here
                            // the final group is optional too. A bare RE therefore matches and
                            // prints only the heading, while RETSRA lists Thunderstorms Rain after
                            // it.
                            var weatherPastReg = new Regex("^RE(\\-|\\+)?(VC)?(MI|BC|BL|SH|TS|FZ|PR)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS)?(DZ|RA|SN|SG|IC|PL|GR|GS|BR|FG|FU|VA|DU|SA|HZ|PO|SQ|FC|SS|DS)?$");
                            var weatherPast = ((IEnumerable<string>)from Group g in weatherPastReg.Match(token).Groups
                                                                         select g.Value).ToArray<string>();

                            // This loop repeats the group-to-word mapping of the present-weather
                            // loop above, so a word added or changed in one list is not picked up
                            // by the other.
                            for (int i = 1; i < weatherPast.Length; i++)
                            {
                                if (weatherPast[i] == "-")
                                    Add_output("Light ", resultStrBuffer);
                                if (weatherPast[i] == "+")
                                    Add_output("Strong ", resultStrBuffer);
                                if (weatherPast[i] == "VC")
                                    Add_output("In the vicinity, ", resultStrBuffer);
                                if (weatherPast[i] == "MI")
                                    Add_output("Shallow ", resultStrBuffer);
                                if (weatherPast[i] == "BC")
                                    Add_output("Patches of ", resultStrBuffer);
                                if (weatherPast[i] == "SH")
                                    Add_output("Showers of ", resultStrBuffer);
                                if (weatherPast[i] == "TS")
                                    Add_output("Thunderstorms ", resultStrBuffer);
                                if (weatherPast[i] == "FZ")
                                    Add_output("Freezing (or super-cooled) ", resultStrBuffer);
                                if (weatherPast[i] == "PR")
                                    Add_output("Partial ", resultStrBuffer);
                                if (weatherPast[i] == "DZ")
                                    Add_output("Drizzle ", resultStrBuffer);
                                if (weatherPast[i] == "RA")
                                    Add_output("Rain ", resultStrBuffer);
                                if (weatherPast[i] == "SN")
                                    Add_output("Snow ", resultStrBuffer);
                                if (weatherPast[i] == "SG")
                                    Add_output("Snow grains ", resultStrBuffer);
                                if (weatherPast[i] == "IC")
                                    Add_output("Ice Crystals ", resultStrBuffer);
                                if (weatherPast[i] == "PL")
                                    Add_output("Ice Pellets ", resultStrBuffer);
                                if (weatherPast[i] == "GR")
                                    Add_output("Hail ", resultStrBuffer);
                                if (weatherPast[i] == "GS")
                                    Add_output("Small hail (< 5 mm diameter) and/or snow pellets ", resultStrBuffer);
                                if (weatherPast[i] == "BR")
                                    Add_output("Mist ", resultStrBuffer);
                                if (weatherPast[i] == "FG")
                                    Add_output("Fog ", resultStrBuffer);
                                if (weatherPast[i] == "FU")
                                    Add_output("Smoke ", resultStrBuffer);
                                if (weatherPast[i] == "VA")
                                    Add_output("Volcanic Ash ", resultStrBuffer);
                                if (weatherPast[i] == "DU")
                                    Add_output("Widespread dust ", resultStrBuffer);
                                if (weatherPast[i] == "SA")
                                    Add_output("Sand ", resultStrBuffer);
                                if (weatherPast[i] == "HZ")
                                    Add_output("Haze ", resultStrBuffer);
                                if (weatherPast[i] == "PO")
                                    Add_output("Dust/Sand whirls ", resultStrBuffer);
                                if (weatherPast[i] == "SQ")
                                    Add_output("Squall ", resultStrBuffer);
                                if (weatherPast[i] == "FC")
                                    Add_output("Funnel clouds ", resultStrBuffer);
                                if (weatherPast[i] == "SS")
                                    Add_output("Sandstorm ", resultStrBuffer);
                                if (weatherPast[i] == "DS")
                                    Add_output("Duststorm ", resultStrBuffer);
                            }
                            Add_output("\n", resultStrBuffer);
                        }
                        else if (new Regex("^(M?\\d\\d|\\/\\/)\\/(M?\\d\\d)?$").IsMatch(token))
                        {
                            // Temperature and dewpoint in whole degrees Celsius: two digits each,
                            // with M marking a negative value. A missing temperature is written
                            // //, and the dewpoint may be absent, as in M05/M10 or 12/.
                            var getTemperatureAndDewpointReg = new Regex("^(M?\\d\\d|\\/\\/)\\/(M?\\d\\d)?$");
                            var temperatureAndDewpoint = ((IEnumerable<string>)from Group g in getTemperatureAndDewpointReg.Match(token).Groups
                                                                               select g.Value).ToArray<string>();

                            // Group 1 is always at least two characters, so reading its first
                            // character is safe. An M is replaced by a minus sign, and the digits
                            // are printed as written rather than parsed, so leading zeros remain.
                            if (temperatureAndDewpoint[1].ToCharArray()[0] == 'M')
                                Add_output("Temperature: -" + temperatureAndDewpoint[1].SubStringForJS(1, 2) + " degrees Celsius\n", resultStrBuffer);
                            else
                                Add_output("Temperature: " + temperatureAndDewpoint[1].SubStringForJS(0, 2) + " degrees Celsius\n", resultStrBuffer);
                            // An empty dewpoint group, as in 12/, produces no dewpoint line.
                            if (temperatureAndDewpoint[2] != "")
                            {
                                if (temperatureAndDewpoint[2].ToCharArray()[0] == 'M')
                                    Add_output("Dewpoint: -" + temperatureAndDewpoint[2].SubStringForJS(1, 2) + " degrees Celsius\n", resultStrBuffer);
                                else
                                    Add_output("Dewpoint: " + temperatureAndDewpoint[2].SubStringForJS(0, 2) + " degrees Celsius\n", resultStrBuffer);
                            }
                        }
                        else if (token == "SKC")
                        {
                            Add_output("Clear sky\n", resultStrBuffer);
                        }
                        else if (new Regex("^VV(\\d{3}|\\/{3})$").IsMatch(token))
                        {
                            // Vertical visibility in hundreds of feet, or /// when it cannot be
                            // assessed; VV002 prints 200 feet.
                            var getSkyObscuredVisibilityReg = new Regex("^VV(\\d{3}|\\/{3})$");
                            var skyObscured = ((IEnumerable<string>)from Group g in getSkyObscuredVisibilityReg.Match(token).Groups
                                                                   select g.Value).ToArray<string>();

                            Add_output("Sky is obscured -- vertical visibility", resultStrBuffer);
                            if (skyObscured[1] == "///")
                                Add_output(" cannot be assessed\n", resultStrBuffer);
                            else
                                Add_output(": " + (100 * Int32.Parse(skyObscured[1], System.Globalization.CultureInfo.InvariantCulture)) + " feet\n", resultStrBuffer);
                        }
                        else if (new Regex("^(FEW|SCT|BKN|OVC)(\\d{3})(CB|TCU)?$").IsMatch(token))
                        {
                            // Cloud layer: an amount code, a three-digit base in hundreds of feet,
                            // and an optional CB or TCU.
                            var getCloudReg = new Regex("^(FEW|SCT|BKN|OVC)(\\d{3})(CB|TCU)?$");
                            var cloud = ((IEnumerable<string>)from Group g in getCloudReg.Match(token).Groups
                                                              select g.Value).ToArray<string>();

                            Add_output("Clouds: ", resultStrBuffer);
                            if (cloud[1] == "FEW")
                                Add_output("A few ", resultStrBuffer);
                            else if (cloud[1] == "SCT")
                                Add_output("Scattered ", resultStrBuffer);
                            else if (cloud[1] == "BKN")
                                Add_output("Broken sky ", resultStrBuffer);
                            else if (cloud[1] == "OVC")
                                Add_output("Overcast sky ", resultStrBuffer);

                            // The base is multiplied by 100 after parsing, so BKN030CB gives:
                            // Clouds: Broken sky , at 3000 feet above aerodrome level,
                            // cumulonimbus.
                            Add_output(", at " + (100 * Int32.Parse(cloud[2], System.Globalization.CultureInfo.InvariantCulture)) + " feet above aerodrome level", resultStrBuffer);

                            if (cloud[3] == "CB")
                                Add_output(", cumulonimbus", resultStrBuffer);
                            else if (cloud[3] == "TCU")
                                Add_output(", towering cumulus", resultStrBuffer);

                            Add_output("\n", resultStrBuffer);
                        }
                        else if (token == "WS")
                        {
                            // WS, ALL and RWY write sentence fragments, and only RWY ends the
                            // line, so WS ALL RWY builds one line over three calls: There is
                            // wind-shear in all runways. WS followed by RWY24L is completed by the
                            // runway branch below instead.
                            Add_output("There is wind-shear in ", resultStrBuffer);
                        }
                        else if (token == "ALL")
                        {
                            Add_output("all ", resultStrBuffer);
                        }
                        else if (token == "RWY")
                        {
                            Add_output("runways\n", resultStrBuffer);
                        }
                        else if (new Regex("^RWY(\\d{2})(L|C|R)?$").IsMatch(token))
                        {
                            // Single runway designator: two digits with an optional L/C/R. RWY24L
                            // prints runway 24 Left and ends the line.
                            var getRunWayLayReg = new Regex("^RWY(\\d{2})(L|C|R)?$");
                            var runWayLay = ((IEnumerable<string>)from Group g in getRunWayLayReg.Match(token).Groups
                                                                  select g.Value).ToArray<string>();

                            Add_output("runway " + runWayLay[1], resultStrBuffer);
                            if (runWayLay[2] == "L")
                                Add_output(" Left", resultStrBuffer);
                            else if (runWayLay[2] == "C")
                                Add_output(" Central", resultStrBuffer);
                            else if (runWayLay[2] == "R")
                                Add_output(" Right", resultStrBuffer);
                            Add_output("\n", resultStrBuffer);
                        }
                        else if (token == "NSW")
                        {
                            // NSW and NSC are exact keywords, and each produces one complete line.
                            Add_output("No significant weather phenomena are observed at present\n", resultStrBuffer);
                        }
                        else if (token == "NSC")
                        {
                            Add_output("No significant clouds are observed below 5000 feet or below the minimum sector altitude (whichever is higher)\n", resultStrBuffer);
                        }
                        else if (token == "BECMG")
                        {
                            // BECMG and TEMPO print only a heading line; the groups that follow
                            // are decoded by later calls as separate tokens.
                            Add_output("The following weather phenomena are expected to arise soon:\n", resultStrBuffer);
                        }
                        else if (token == "TEMPO")
                        {
                            Add_output("The following weather phenomena are expected to arise temporarily:\n", resultStrBuffer);
                        }
                        else if (new Regex("^FM(\\d{2})(\\d{2})Z?$").IsMatch(token))
                        {
                            // FM, TL and AT time groups take four digits plus an optional trailing
                            // Z and print hours and minutes. Each ends with a comma rather than a
                            // newline, so the next token's text continues the same line. FM1530
                            // prints From 15:30 UTC, indented by four spaces.
                            var getFMReg = new Regex("^FM(\\d{2})(\\d{2})Z?$");
                            var FM = ((IEnumerable<string>)from Group g in getFMReg.Match(token).Groups
                                                              select g.Value).ToArray<string>();

                            Add_output("    From " + FM[1] + ":" + FM[2] + " UTC, ", resultStrBuffer);
                        }
                        else if (new Regex("^TL(\\d{2})(\\d{2})Z?$").IsMatch(token))
                        {
                            var getTLReg = new Regex("^TL(\\d{2})(\\d{2})Z?$");
                            var TL = ((IEnumerable<string>)from Group g in getTLReg.Match(token).Groups
                                                           select g.Value).ToArray<string>();

                            // Same layout as FM but without the indent, so TL and AT text simply
                            // continues whatever the line already holds.
                            Add_output("Until " + TL[1] + ":" + TL[2] + " UTC, ", resultStrBuffer);
                        }
                        else if (new Regex("^AT(\\d{2})(\\d{2})Z?$").IsMatch(token))
                        {
                            var getATReg = new Regex("^AT(\\d{2})(\\d{2})Z?$");
                            var AT = ((IEnumerable<string>)from Group g in getATReg.Match(token).Groups
                                                           select g.Value).ToArray<string>();

                            Add_output("At " + AT[1] + ":" + AT[2] + " UTC, ", resultStrBuffer);
                        }
                        else if (new Regex("^(\\d\\d)(\\d|C|\\/)(\\d|L|\\/)(\\d\\d|RD|\\/\\/)(\\d\\d|\\/\\/)$").IsMatch(token))
                        {
                            // Runway state group of exactly eight characters: runway code, deposit
                            // type, extent, depth and friction, each of which can be / when not
                            // reported. C, L and RD are accepted so that the CLRD form, such as
                            // 88CLRD95, also matches.
                            var getRunWayStateReg = new Regex("^(\\d\\d)(\\d|C|\\/)(\\d|L|\\/)(\\d\\d|RD|\\/\\/)(\\d\\d|\\/\\/)$");
                            var runWayState = ((IEnumerable<string>)from Group g in getRunWayStateReg.Match(token).Groups
                                                                     select g.Value).ToArray<string>();
                            Add_output("Runway state:\n", resultStrBuffer);

                            // Codes below 50 name the runway itself (or its left runway), codes 50
                            // to 87 encode the right runway by adding 50, and 88 means all
                            // runways. So 74 prints Runway 24 Right, and codes 89 to 99 print no
                            // runway text.
                            int runwayDirection = Int32.Parse(runWayState[1], System.Globalization.CultureInfo.InvariantCulture);

                            if (runwayDirection < 50)
                            {
                                Add_output("    Runway " + runWayState[1] + " (or " + runWayState[1] + " Left): ", resultStrBuffer);
                            }
                            else if (runwayDirection < 88)
                                Add_output("    Runway " + (runwayDirection - 50) + " Right: ", resultStrBuffer);
                            else if (runwayDirection == 88)
                                Add_output("    All runways: ", resultStrBuffer);

                            // When the slice taken from position 2 reads CLRD, the deposit, extent
                            // and depth fields are replaced by "clear"; friction is still decoded
                            // below.
                            if (token.SubStringForJS(2, 4) == "CLRD")
                                Add_output("clear, ", resultStrBuffer);
                            else
                            {
                                if (runWayState[2] == "0")
                                    Add_output("clear and dry, ", resultStrBuffer);
                                else if (runWayState[2] == "1")
                                    Add_output("damp, ", resultStrBuffer);
                                else if (runWayState[2] == "2")
                                    Add_output("wet or water patches, ", resultStrBuffer);
                                else if (runWayState[2] == "3")
                                    Add_output("rime or frost covered, ", resultStrBuffer);
                                else if (runWayState[2] == "4")
                                    Add_output("dry snow, ", resultStrBuffer);
                                else if (runWayState[2] == "5")
                                    Add_output("wet snow, ", resultStrBuffer);
                                else if (runWayState[2] == "6")
                                    Add_output("slush, ", resultStrBuffer);
                                else if (runWayState[2] == "7")
                                    Add_output("ice, ", resultStrBuffer);
                                else if (runWayState[2] == "8")
                                    Add_output("compacted or rolled snow, ", resultStrBuffer);
                                else if (runWayState[2] == "9")
                                    Add_output("frozen ruts or ridges, ", resultStrBuffer);
                                else if (runWayState[2] == "/")
                                    Add_output("deposit not reported, ", resultStrBuffer);
                                // Extent: only 1, 2, 5, 9 and / have text; any other digit prints
                                // nothing for this field.
                                if (runWayState[3] == "1")
                                    Add_output("contamination 10% or less, ", resultStrBuffer);
                                else if (runWayState[3] == "2")
                                    Add_output("contamination 11% to 25%, ", resultStrBuffer);
                                else if (runWayState[3] == "5")
                                    Add_output("contamination 26% to 50%, ", resultStrBuffer);
                                else if (runWayState[3] == "9")
                                    Add_output("contamination 51% to 100%, ", resultStrBuffer);
                                else if (runWayState[3] == "/")
                                    Add_output("contamination not reported, ", resultStrBuffer);
                                if (runWayState[4] == "//")
                                    Add_output("depth of deposit not reported, ", resultStrBuffer);
                                else
                                {
                                    // Depths 00 to 90 are millimetres, with 00 meaning under 1 mm,
                                    // so 05 prints "deposit is 5 mm deep". Codes 92 to 97 step
                                    // from 10 to 35 cm in 5 cm steps, 98 means 40 cm or more, 99
                                    // means non-operational, and 91 prints nothing.
                                    int depthOfDeposit = Int32.Parse(runWayState[4], System.Globalization.CultureInfo.InvariantCulture);
                                    if (depthOfDeposit == 0)
                                        Add_output("deposit less than 1 mm deep, ", resultStrBuffer);
                                    else if (depthOfDeposit > 0 && depthOfDeposit < 91)
                                        Add_output("deposit is " + depthOfDeposit + " mm deep, ", resultStrBuffer);
                                    else if (depthOfDeposit == 92)
                                        Add_output("deposit is 10 cm deep, ", resultStrBuffer);
                                    else if (depthOfDeposit == 93)
                                        Add_output("deposit is 15 cm deep, ", resultStrBuffer);
                                    else if (depthOfDeposit == 94)
                                        Add_output("deposit is 20 cm deep, ", resultStrBuffer);
                                    else if (depthOfDeposit == 95)
                                        Add_output("deposit is 25 cm deep, ", resultStrBuffer);
                                    else if (depthOfDeposit == 96)
                                        Add_output("deposit is 30 cm deep, ", resultStrBuffer);
                                    else if (depthOfDeposit == 97)
                                        Add_output("deposit is 35 cm deep, ", resultStrBuffer);
                                    else if (depthOfDeposit == 98)
                                        Add_output("deposit is 40 cm or more deep, ", resultStrBuffer);
                                    else if (depthOfDeposit == 99)
                                        Add_output("runway(s) is/are non-operational due to snow, slush, ice, large drifts or runway clearance, but depth of deposit is not reported, ", resultStrBuffer);
                                }
                            }
                            if (runWayState[5] == "//")
                                Add_output("braking action not reported", resultStrBuffer);
                            else
                            {
                                // Friction below 91 is a coefficient in hundredths, printed as 0.
                                // followed by the two digits, so 45 gives friction coefficient
                                // 0.45. Codes 91 to 95 become braking-action words, 99 means
                                // unreliable, and 96 to 98 print nothing.
                                int friction = Int32.Parse(runWayState[5], System.Globalization.CultureInfo.InvariantCulture);

                                if (friction < 91)
                                    Add_output("friction coefficient 0." + runWayState[5], resultStrBuffer);
                                else
                                {
                                    if (friction == 91)
                                        Add_output("braking action is poor", resultStrBuffer);
                                    else if (friction == 92)
                                        Add_output("braking action is medium/poor", resultStrBuffer);
                                    else if (friction == 93)
                                        Add_output("braking action is medium", resultStrBuffer);
                                    else if (friction == 94)
                                        Add_output("braking action is medium/good", resultStrBuffer);
                                    else if (friction == 95)
                                        Add_output("braking action is good", resultStrBuffer);
                                    else if (friction == 99)
                                        Add_output("braking action figures are unreliable", resultStrBuffer);
                                }
                            }
                            Add_output("\n", resultStrBuffer);
                        }
                        else if (token == "SNOCLO")
                        {
                            Add_output("Aerodrome is closed due to snow on runways\n", resultStrBuffer);
                        }
                        else if (new Regex("^W(M)?(\\d\\d)\\/S(\\d)").IsMatch(token))
                        {
                            // Sea-surface group: W, an optional M for a negative value, a
                            // two-digit temperature, a slash, then S and a one-digit sea state.
                            // The pattern is not anchored at the end, so any characters after that
                            // digit are ignored.
                            var getSeaSurfaceReg = new Regex("^W(M)?(\\d\\d)\\/S(\\d)");
                            var seaSurface = ((IEnumerable<string>)from Group g in getSeaSurfaceReg.Match(token).Groups
                                                                   select g.Value).ToArray<string>();


                            Add_output("Sea surface temperature: ", resultStrBuffer);

                            if (seaSurface[1] == "M")
                                Add_output("-", resultStrBuffer);
                            // Parsing drops leading zeros, so WM02/S3 prints -2 degrees Celsius
                            // followed by a wave height of 0,5-1,25 m.
                            Add_output(Int32.Parse(seaSurface[2], System.Globalization.CultureInfo.InvariantCulture) + " degrees Celsius\n", resultStrBuffer);


                            Add_output("Sea waves have height: ", resultStrBuffer);

                            // Every sea-state digit from 0 to 9 has its own branch, which prints a
                            // wave-height band with comma decimals.
                            if (seaSurface[3] == "0")
                                Add_output("0 m (calm)\n", resultStrBuffer);
                            else if (seaSurface[3] == "1")
                                Add_output("0-0,1 m\n", resultStrBuffer);
                            else if (seaSurface[3] == "2")
                                Add_output("0,1-0,5 m\n", resultStrBuffer);
                            else if (seaSurface[3] == "3")
                                Add_output("0,5-1,25 m\n", resultStrBuffer);
                            else if (seaSurface[3] == "4")
                                Add_output("1,25-2,5 m\n", resultStrBuffer);
                            else if (seaSurface[3] == "5")
                                Add_output("2,5-4 m\n", resultStrBuffer);
                            else if (seaSurface[3] == "6")
                                Add_output("4-6 m\n", resultStrBuffer);
                            else if (seaSurface[3] == "7")
                                Add_output("6-9 m\n", resultStrBuffer);
                            else if (seaSurface[3] == "8")
                                Add_output("9-14 m\n", resultStrBuffer);
                            else if (seaSurface[3] == "9")
                                Add_output("more than 14 m (huge!)\n", resultStrBuffer);
                        }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses the report header in a fixed order: optional date, optional clock time, report
        /// type, location, day and time, and an AUTO or COR flag. Every remaining token is then
        /// decoded one by one. An input that ends before the day-and-time group can index past the
        /// end of the tokens.
        /// </summary>
        private static string Metar_decode(string text, StringBuilder resultStrBuffer)
        {

            // CRLF is listed first so that a Windows line break becomes a single space. Replacing
            // CR and LF separately would leave two spaces, and the empty token between them would
            // later be reported as having 0 length.
            string replaceText = new Regex("(\\x0d\\x0a)|\\x0D|\\x0A").Replace(text, " ");

            // Drops the '=' that ends a report and everything after it, so any text following the
            // first report is ignored.
            int cutFatherStartIndex = replaceText.IndexOf("=", StringComparison.InvariantCultureIgnoreCase);

            if (cutFatherStartIndex > -1)
            {
                replaceText = replaceText.SubStringForJS(0, cutFatherStartIndex);
            }

            // Splitting on single spaces keeps an empty string wherever two spaces meet; the final
            // loop reports those instead of decoding them.
            var tokens = replaceText.Split(new char[] { ' ' });

            // startIndex moves past each header token as it is recognised; an optional token that
            // is absent leaves it unchanged.
            int startIndex = 0;

            // Optional leading date stamp shaped as four digits, slash, two digits, slash, two
            // digits; only the start of the token is checked.
            System.Text.RegularExpressions.Regex dateTimeWithUTCReg = new System.Text.RegularExpressions.Regex("^\\d\\d\\d\\d\\/\\d\\d\\/\\d\\d");

            if (dateTimeWithUTCReg.IsMatch(tokens[startIndex]))
                startIndex++;

            // Optional clock time such as 12:50; again only the start of the token is checked.
            System.Text.RegularExpressions.Regex dateTimeReg = new System.Text.RegularExpressions.Regex("^\\d\\d:\\d\\d");

            if (dateTimeReg.IsMatch(tokens[startIndex]))
                startIndex++;

            // METAR is skipped silently and SPECI is announced. If neither word is present, the
            // same token is treated as the location.
            if (tokens[startIndex] == "METAR")
                startIndex++;
            else if (tokens[startIndex] == "SPECI")
            {
                Add_output("Report is a SPECIAL report\n", resultStrBuffer);
                startIndex++;
            }

            // Only the length is checked, so any four-character token is accepted as the station
            // identifier. Anything else stops decoding and returns the text written so far.
            if (tokens[startIndex].Length == 4)
            {
                Add_output("Location: " + tokens[startIndex] + "\n", resultStrBuffer);
                startIndex++;
            }
            else
            {
                Add_output("Invalid report: malformed location token '" + tokens[startIndex] + "' \n" +
                           "-- it should be 4 characters long!", resultStrBuffer);

                return resultStrBuffer.ToString();
            }

            // Accepts six digits followed by Z, or the same six digits without Z. The length test
            // runs first, so the six character reads only happen on tokens at least six long. In
            // 151250Z the first two digits are the day of month and the next four are the UTC
            // hours and minutes.
            if ((((tokens[startIndex].Length == 7 && tokens[startIndex].ToCharArray()[6] == 'Z') || tokens[startIndex].Length == 6) //whether the time zone is 'Z'(uniform time zone)
                && (Is_num_digit(tokens[startIndex].ToCharArray()[0])
                    && Is_num_digit(tokens[startIndex].ToCharArray()[1])
                    && Is_num_digit(tokens[startIndex].ToCharArray()[2])
                    && Is_num_digit(tokens[startIndex].ToCharArray()[3])
                    && Is_num_digit(tokens[startIndex].ToCharArray()[4])
                    && Is_num_digit(tokens[startIndex].ToCharArray()[5]))))
            {
                Add_output("Day of month: " + tokens[startIndex].SubStringForJS(0, 2) + "\n", resultStrBuffer);
                Add_output("Time: " + tokens[startIndex].SubStringForJS(2, 2) + ":" + tokens[startIndex].SubStringForJS(4, 2) + " UTC", resultStrBuffer);
                // The six-digit form is still decoded but is flagged as non-compliant because the
                // Z suffix is missing.
                if (tokens[startIndex].Length == 6)
                    Add_output(" (Time specification is non-compliant!)", resultStrBuffer);
                Add_output("\n", resultStrBuffer);
                startIndex++;
            }
            else
            {
                Add_output("Time token not found or with wrong format!", resultStrBuffer);
                return resultStrBuffer.ToString();
            }

            // The bounds checks allow a report to end right after the time group. Only one of AUTO
            // or COR is consumed here, so a second flag goes on to Decode_token like any other
            // token.
            if (startIndex < tokens.Length && tokens[startIndex] == "AUTO")
            {
                Add_output("Report is fully automated, with no human intervention or oversight\n", resultStrBuffer);
                startIndex++;
            }
            else if (startIndex < tokens.Length && tokens[startIndex] == "COR")
            {
                Add_output("Report is a correction over a METAR or SPECI report\n", resultStrBuffer);
                startIndex++;
            }

            // Each remaining token is upper-cased with the invariant culture so that lowercase
            // input matches the upper-case patterns in Decode_token; the results build up in order
            // in the shared buffer.
            for (int i = startIndex; i < tokens.Length; i++)
            {
                if (tokens[i].Length > 0)
                {
                    Decode_token(tokens[i].ToUpperInvariant(), resultStrBuffer);
                }
                else
                {
                    // Empty tokens come from repeated spaces, or from a space just before the '='
                    // cut, as in "Q1013 =". Each one produces a notice line instead of a call to
                    // Decode_token.
                    Add_output("Next token has 0 length\n", resultStrBuffer);
                }
            }
            return resultStrBuffer.ToString();
        }
    }
}
