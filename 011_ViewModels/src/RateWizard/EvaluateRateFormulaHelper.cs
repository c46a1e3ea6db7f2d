/*
 * Evaluates and rewrites plain-text pricing formulas. A formula is a set of lines: If conditions
 * on Pieces, Weight or Mileage, Total assignments, and marker lines for lanes, else-branches and
 * the cumulative flag. EvaluateFullFormula splits a formula into else-separated parts with
 * BreakFormulaIntoParts and then works in one of three ways: it uses the first part whose
 * condition holds, it prices each tier separately and sums the tiers in cumulative mode, or it
 * accepts only literal totals when the result-value option is set. Conditions go through
 * EvaluateConditionLine and EvaluateCondition, and totals go through CalculateResult and its token
 * parsers. The pricing-object modifier sits in two static fields that the entry methods set before
 * evaluating and EvaluateCondition reads, so every caller of the class shares it. The lane and
 * build methods split, join and normalise formula text without evaluating it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Utils;
using Utils.Windows;

namespace ViewModels.RateWizard {

    public static class EvaluateRateFormulaHelper {

        #region Fields
        /// <summary>
        /// Operator and operand applied to a quantity before it is compared in EvaluateCondition.
        /// These are static, so they hold whatever the last EvaluateFullFormula or
        /// EvaluateFormulaPiece call stored, and EvaluateCondition uses them only when the value is
        /// above zero.
        /// </summary>
        private static string PricingObjectModifier;
        private static decimal PricingObjectModifierValue = 0;
        /// <summary>
        /// Marker lines matched by exact text. The cumulative flag is recognised only in the form
        /// "Cumulative = 1", and BuildFullFormula writes it into the first part only.
        /// </summary>
        public static readonly String CUMULATIVE_BASE = "Cumulative = ";
        public static readonly String CUMULATIVE_TRUE = CUMULATIVE_BASE + "1";
        public static readonly String CUMULATIVE_FALSE = CUMULATIVE_BASE + "0";
        public static readonly String INIT_TOTAL = "Total = 0";
        public static readonly String RESULT = "Result = Total";
        /// <summary>
        /// Separator between alternative parts of one formula, and between lanes once
        /// BreakFormulaIntoLanes has joined them.
        /// </summary>
        public static readonly String CONNECTOR = "// Else";
        /// <summary>
        /// Prefix of a lane header line, followed by the lane number, as written by
        /// BuildFormulaFromLanes.
        /// </summary>
        public static readonly String LANE = "Lane = ";
        #endregion Fields

        #region Public Methods

        /// <summary>
        /// Returns the price for the given quantities, or 0 when nothing applies. The modifier
        /// arguments are copied into the shared static fields first, because the condition checks
        /// reached through the helpers read them from there.
        /// </summary>
        public static decimal EvaluateFullFormula(string formula, decimal pieces, decimal weight, decimal mileage, bool isResultValueChecked, string pricingObjectModifier = "", decimal pricingObjectModifierValue = 0) {
            decimal result = 0;
            PricingObjectModifier = pricingObjectModifier;
            PricingObjectModifierValue = pricingObjectModifierValue;
            bool isCumulative = false;
            // Cumulative mode is detected anywhere in the formula text, not only on the first
            // line.
            if (formula.Contains(CUMULATIVE_TRUE)) {
                isCumulative = true;
            }
            // Each part starts with "Total = 0" and ends with "Result = Total". The threshold
            // lists line up with the parts by index, and only their first three (Pieces, Weight,
            // Mileage of the first comparison) are used below.
            var parts = BreakFormulaIntoParts(formula);
            (List<decimal> piecesT, List<decimal> weightT, List<decimal> mileageT, List<decimal> pieces1T, List<decimal> weight1T, List<decimal> mileage1T) = GetValuesForSegments(parts, pieces, weight, mileage, isResultValueChecked);

            // The overflow amounts are declared outside the part loop. A later tier can therefore
            // fall back on the overflow left by an earlier tier.
            decimal tmpPieces = 0, tmpWeight = 0, tmpMileage = 0;
            // Result-value mode accepts only a literal number on a Total line, because
            // CalculateResult is told to ignore expressions. The first part with a matching
            // condition decides the price.
            if (isResultValueChecked) {
                var isCondition = false;
                for (int i = 0; i < parts.Count; i++) {
                    var part = parts[i];
                    var segs = part.Split('\n');
                    foreach (var seg in segs) {
                        // The trailing space means only lines starting with "if " followed by a
                        // space count as conditions here. Each such line replaces the previous
                        // outcome.
                        if (seg.ToLower().StartsWith("if ")) {
                            isCondition = EvaluateConditionLine(seg, pieces, weight, mileage);
                        } else if (isCondition && seg.ToLower().StartsWith("total") && seg.ToLower() != "total = 0") {
                            // The initialising "Total = 0" line is skipped so that it cannot count
                            // as the answer. Only the first other Total line after a true
                            // condition is used.
                            result = CalculateResult(seg, pieces, weight, mileage, isResultValueChecked);
                            break;
                        }
                    }
                    // The condition outcome is checked after the whole part. A true condition in
                    // an earlier part stops the search, and a false one lets the next part be
                    // tried.
                    if (isCondition) {
                        break;
                    }
                }
            }
            else {
                for (var i=0; i<parts.Count; i ++)  {
                    var part = parts[i];
                    if (!isResultValueChecked) {
                        // Tiered pricing. Each part prices only the slice of each quantity between
                        // the previous part's threshold and its own, and the slices are added
                        // together.
                        if (isCumulative) {
                            var partsA = part.Split('\n');
                            for (int j = 0; j < partsA.Length; ++j) {
                                string line = partsA[j].Trim();
                                // Runs once for every line of the part that starts with "if". That
                                // line's slice is computed from the thresholds, not from the text
                                // of the condition.
                                if (line.ToLower().StartsWith("if")) {
                                    //check for firsts
                                    decimal pieces1 = 0, weight1 = 0, mileage1 = 0;
                                    // First tier. The slice runs from zero to the first threshold,
                                    // and anything above it is kept as overflow. Example: with a
                                    // Weight threshold of 100 and weight 150, weight1 is 100 and
                                    // tmpWeight is 50.
                                    if (i == 0) {
                                        if (pieces <= piecesT[0]) {
                                            pieces1 = pieces;
                                            tmpPieces = 0;
                                        } else {
                                            pieces1 = piecesT[i];
                                            tmpPieces = pieces - piecesT[0];
                                        }
                                        if (weight <= weightT[0]) {
                                            weight1 = weight;
                                            tmpWeight = 0;
                                        } else {
                                            weight1 = weightT[i];
                                            tmpWeight = weight - weightT[0];
                                        }
                                        if (mileage <= mileageT[0]) {
                                            mileage1 = mileage;
                                            tmpMileage = 0;
                                        } else {
                                            mileage1 = mileageT[i];
                                            tmpMileage = mileage - mileageT[0];
                                        }
                                    } else {
                                        // Later tiers. Example: with Weight thresholds 100 and 200
                                        // and weight 150, the second part gets weight1 = 150 - 100
                                        // = 50 and no overflow. With weight 250 it gets 200 - 100
                                        // = 100 and an overflow of 50.
                                        if (pieces <= piecesT[i]) {
                                            pieces1 = pieces - piecesT[i-1];
                                            tmpPieces = 0;
                                        } else {
                                            pieces1 = piecesT[i] - piecesT[i-1];
                                            tmpPieces = pieces - piecesT[i];
                                        }
                                        if (weight <= weightT[i]) {
                                            weight1 = weight - weightT[i-1];
                                            tmpWeight = 0;
                                        } else {
                                            weight1 = weightT[i] - weightT[i - 1];
                                            tmpWeight = weight - weightT[i];
                                        }
                                        if (mileage <= mileageT[i]) {
                                            mileage1 = mileage - mileageT[i-1];
                                            tmpMileage = 0;
                                        } else {
                                            mileage1 = mileageT[i] - mileageT[i - 1];
                                            tmpMileage = mileage - mileageT[i];
                                        }
                                    }
                                    // Only the first Total line of the part, other than the
                                    // initialiser, is priced. It receives the slice quantities
                                    // instead of the full ones.
                                    var segs = part.Split('\n');
                                    foreach (var seg in segs) {
                                        if (seg.ToLower().StartsWith("total") && seg.ToLower() != "total = 0") {
                                            // The slice is priced when any of its three quantities
                                            // is positive. Otherwise the overflow amounts are
                                            // priced, which may still hold values from an earlier
                                            // part. When both are zero or negative, the tier adds
                                            // nothing.
                                            if ((pieces1 > 0 || weight1 > 0) || mileage1 > 0) {
                                                result += CalculateResult(seg, pieces1, weight1, mileage1, isResultValueChecked);
                                            } else if((tmpPieces > 0 || tmpWeight > 0) || tmpMileage > 0) {
                                                result += CalculateResult(seg, tmpPieces, tmpWeight, tmpMileage, isResultValueChecked);
                                            }
                                            Logging.WriteLogLine("DEBUG result: " + result.ToString());
                                            break;
                                        }
                                    }
                                }
                            }
                        } else {
                            // Non-cumulative mode. The parts are tried in order, and the first one
                            // whose evaluation is above zero supplies the result. A part that
                            // evaluates to 0 passes control to the next one.
                            foreach (var p in parts) {
                                result = EvaluateFormulaPiece(p, pieces, weight, mileage, isResultValueChecked, pricingObjectModifier, pricingObjectModifierValue);
                                if (result > 0) {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            Logging.WriteLogLine("DEBUG result: " + result.ToString());
            return result;
        }

        /// <summary>
        /// Builds per-part threshold lists from the first If line of each part. The first three
        /// lists hold the values of the first comparison, and the last three hold the second
        /// comparison of a two-clause condition. A zero marks a quantity that the part does not
        /// test.
        /// </summary>
        private static (List<decimal>, List<decimal>, List<decimal>, List<decimal>, List<decimal>, List<decimal>) GetValuesForSegments(List<string> segments, decimal pieces, decimal weight, decimal mileage, bool isResultValueChecked) {
            List<decimal> pieces1 = new();
            List<decimal> weight1 = new();
            List<decimal> mileage1 = new();
            List<decimal> pieces2 = new();
            List<decimal> weight2 = new();
            List<decimal> mileage2 = new();
            // In result-value mode no thresholds are needed, so six empty lists are returned.
            if (!isResultValueChecked) {
                for (var i = 0; i < segments.Count; i++) {
                    var segment = segments[i];
                    var lines = segment.Split('\n');
                    foreach (var line in lines) {
                        // The line is not trimmed before this test, so leading whitespace hides a
                        // condition from threshold collection.
                        if (line.ToLower().StartsWith("if")) {
                            //Scheme 1
                            var comps = line.Trim().Split(' ');
                            // Single comparison, for example "If Weight > 100" split on spaces
                            // into tokens 1 to 3. Every list gets exactly one entry, so the index
                            // of a list entry matches the index of its part. A value that does not
                            // parse, or an unknown quantity name, adds nothing.
                            if (comps.Length == 4 || comps.Length == 5) {
                                var comp = comps[1];
                                var value = comps[3];
                                if (decimal.TryParse(value, out decimal val)) {
                                    switch (comp) {
                                        case "Pieces":
                                            pieces1.Add(val); pieces2.Add(0);
                                            weight1.Add(0); weight2.Add(0);
                                            mileage1.Add(0); mileage2.Add(0);
                                            break;
                                        case "Weight":
                                            pieces1.Add(0); pieces2.Add(0);
                                            weight1.Add(val); weight2.Add(0);
                                            mileage1.Add(0); mileage2.Add(0);
                                            break;
                                        case "Mileage":
                                            pieces1.Add(0); pieces2.Add(0);
                                            weight1.Add(0); weight2.Add(0);
                                            mileage1.Add(val); mileage2.Add(0);
                                            break;
                                    }
                                }
                                // Only the first If line of a part is read. Any later condition in
                                // the same part does not affect the thresholds.
                                break;
                            }
                            //Scheme 2
                            if (comps.Length >= 9) {
                                var comp = comps[1];
                                var value = comps[3];
                                // Tracks the length of the list that was extended last. The
                                // padding below uses it to bring every list to that length.
                                int index = 0;
                                if (decimal.TryParse(value, out decimal val)) {
                                    switch (comp) {
                                        case "Pieces":
                                            pieces1.Add(val);
                                            index = pieces1.Count;
                                            break;
                                        case "Weight":
                                            weight1.Add(val);
                                            index = weight1.Count;
                                            break;
                                        case "Mileage":
                                            mileage1.Add(val);
                                            index = mileage1.Count;
                                            break;
                                    }
                                }
                                // Tokens 5 and 7 hold the second clause's quantity and value. Its
                                // threshold goes into the second group of lists.
                                comp = comps[5];
                                value = comps[7];
                                if (decimal.TryParse(value, out decimal val2)) {
                                    switch (comp) {
                                        case "Pieces":
                                            pieces2.Add(val2);
                                            index = pieces2.Count;
                                            break;
                                        case "Weight":
                                            weight2.Add(val2);
                                            index = weight2.Count;
                                            break;
                                        case "Mileage":
                                            mileage2.Add(val2);
                                            index = mileage2.Count;
                                            break;
                                    }
                                }
                                // Pads the lists that did not receive a value. Example: with all
                                // lists at length 2, "If Weight > 100 And Pieces > 5 ..." adds 100
                                // to weight1 and 5 to pieces2, making index 3. The other four
                                // lists each get a 0 so that all six reach length 3.
                                if (pieces1.Count != index) {
                                    pieces1.Add(0);
                                }
                                if (pieces2.Count != index) {
                                    pieces2.Add(0);
                                }
                                if (weight1.Count != index) {
                                    weight1.Add(0);
                                }
                                if (weight2.Count != index) {
                                    weight2.Add(0);
                                }
                                if (mileage1.Count != index) {
                                    mileage1.Add(0);
                                }
                                if (mileage2.Count != index) {
                                    mileage2.Add(0);
                                }
                                break;
                            }
                        }
                    }
                }
            }
            return (pieces1, weight1, mileage1, pieces2, weight2, mileage2);
        }

        /// <summary>
        /// Parses the lane# portion from the formula
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="lane"></param>
        /// <returns></returns>
        public static string GetFormulaForLane(string formula, int lane) {
            // Keeps the lines from the exact header "Lane = N" up to, but not including, the next
            // line that starts with "Lane =". The header itself is included. Example: lane 2 of
            // "Lane = 1\nA\nLane = 2\nB\nLane = 3\nC" gives "Lane = 2\nB". A missing lane, blank
            // text or a lane below 1 gives an empty string.
            string result = string.Empty;
            if (formula.IsNotNullOrWhiteSpace() && lane > 0) {
                var parts = formula.Split('\n');
                if (parts.Length > 0) {
                    var hasLane = false;
                    var laneTitle = "Lane =";
                    var title = laneTitle + " " + lane.ToString();
                    foreach (var part in parts) {
                        if (part == title) {
                            result += part + "\n";
                            hasLane = true;
                        } else {
                            if (part.StartsWith(laneTitle) && hasLane) {
                                break;
                            } else if (hasLane) {
                                result += part + "\n";
                            }
                        }
                    }
                }
            }
            return result.Trim();
        }

        /// <summary>
        /// Reads the number from a four-token condition such as "If Weight &gt; 100". Any other
        /// token count, or a value that does not parse, yields 0.
        /// </summary>
        public static decimal GetValueFromCondition(string condition, decimal startingValue) {
            decimal result = 0;
            var parts = condition.Split(' ');
            if (parts.Length == 4) {
                var value = parts[3];
                decimal.TryParse(value, out result);
            }
            return result;
        }

        /// <summary>
        /// A formula counts as one when some line starts with "Total =" and contains a plus sign
        /// anywhere on it. A line such as "Total = 12.50" alone does not qualify.
        /// </summary>
        public static bool IsFormula(string formula) {
            var isFormula = false;
            var parts = formula.Split('\n');
            foreach (var part in parts) {
                if (part.StartsWith("Total =") && part.Contains("+")) {
                    isFormula = true;
                    break;
                }
            }
            return isFormula;
        }

        /// <summary>
        /// Evaluates one else-part. The modifier fields are overwritten on every call, including
        /// being cleared when no modifier is passed, so the results of earlier calls cannot leak
        /// into this one.
        /// </summary>
        public static decimal EvaluateFormulaPiece(string formula, decimal pieces, decimal weight, decimal mileage, bool isResultValueChecked, string pricingObjectModifier = "", decimal pricingObjectModifierValue = 0) {
            if (pricingObjectModifier.IsNotNullOrWhiteSpace()) {
                PricingObjectModifier = pricingObjectModifier;
                PricingObjectModifierValue = pricingObjectModifierValue;
            } else {
                //clear out in case the previous instance had modifiers.
                //these values can be obtained if the current FM has multiple lanes...
                PricingObjectModifier = string.Empty;
                PricingObjectModifierValue = 0;
            }
            decimal result = 0;
            bool condMet = false;
            var parts = formula.Split('\n');
            for (int i = 0; i < parts.Length; ++i) {
                string line = parts[i].Trim();
                if (line.Contains(CUMULATIVE_BASE)) {
                    continue;
                } else if (line.Contains(INIT_TOTAL) && line.Length == INIT_TOTAL.Length) {
                    continue;
                }
                // The most recent If line decides whether the following Total lines apply. When
                // several Total lines follow a true condition, the last one wins.
                if (line.ToLower().StartsWith("if")) {
                    condMet = EvaluateConditionLine(line, pieces, weight, mileage);
                } else if (line.ToLower().StartsWith("total")) {
                    // A Total line reached while no condition holds ends the scan. A part whose
                    // Total precedes every If line, or has no If line at all, therefore returns 0.
                    if (condMet) result = CalculateResult(line, pieces, weight, mileage, isResultValueChecked);
                    else break;
                }
            }
            return result;
        }

        /// <summary>
        /// Splits on the "// Else" marker and trims each piece. Every non-empty piece is made
        /// self-contained by adding "Total = 0" in front and "Result = Total" at the end when they
        /// are missing. Example: "If Weight &gt; 100\nTotal = 5\n// Else\nTotal = 3" gives two
        /// parts, the second being "Total = 0\nTotal = 3\nResult = Total".
        /// </summary>
        public static List<string> BreakFormulaIntoParts(string formula) {
            List<string> parts = new();
            var tmp = formula.Split(new string[] { CONNECTOR }, StringSplitOptions.RemoveEmptyEntries);
            if (tmp.Length > 0) {
                //expects the first part to be Total = 0 and the last part to equal Result = Total
                foreach (var item in tmp) {
                    var part = item.Trim();
                    if (part.Length > 0) {
                        // Collapses runs of consecutive newlines into one, so blank lines between
                        // statements disappear.
                        part = Regex.Replace(part, @"(\n)+", "$1");
                        // The tests look anywhere in the part, so an initialiser or result line in
                        // the middle of the part also counts as present.
                        if (!part.Contains(INIT_TOTAL)) part = INIT_TOTAL + "\n" + part;
                        if (!part.Contains(RESULT)) part = part + "\n" + RESULT;
                        parts.Add(part);
                    }
                }
            }
            return parts;
        }

		/// <summary>
		/// Splits the same way as BreakFormulaIntoParts, but keeps empty pieces and does not
		/// collapse blank lines. An empty piece becomes just the initialiser and result lines. The
		/// formula and each piece are logged.
		/// </summary>
		public static List<string> BreakFormulaIntoParts_V1(string formula) {
			List<string> parts = new();
            Logging.WriteLogLine("DEBUG formula: " + formula);
			var tmp = formula.Split(new string[] { CONNECTOR }, StringSplitOptions.None);
			if (tmp.Length > 0) {
				//expects the first part to be Total = 0 and the last part to equal Result = Total
				foreach (var item in tmp) {
					var part = item.Trim();
					if (!part.Contains(INIT_TOTAL)) part = INIT_TOTAL + "\n" + part;
					if (!part.Contains(RESULT)) part = part + "\n" + RESULT;
					Logging.WriteLogLine("DEBUG segment: " + part);
					parts.Add(part);
				}
			}
			return parts;
		}

		/// <summary>
		/// Splits a formula into one string per lane, without the "Lane = N" header lines. The
		/// lanes are chained back together with "// Else" markers, so that their concatenation
		/// reads as one list of alternatives.
		/// </summary>
		public static List<string> BreakFormulaIntoLanes(string formula) {
            List<string> parts = new();
            if (formula.IsNotNullOrWhiteSpace()) {
                // A formula without any lane header is returned whole as a single lane.
                if (!formula.Contains(LANE)) {
                    //just one lane
                    parts.Add(formula);
                } else {
                    var tmp = formula.Split(new string[] { LANE }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in tmp) {
                        if (item.IsNotNullOrWhiteSpace()) {
                            // Drops everything up to the first newline, which is the lane number
                            // left after splitting on "Lane = ". A piece with no newline is kept
                            // whole. Any text before the first header is treated as a lane of its
                            // own.
                            var part = item.Substring(item.IndexOf("\n") + 1);
                            part = Regex.Replace(part, @"(\n)+", "$1");
                            if (!part.Contains(RESULT)) {
                                part += "\n" + RESULT;
                            }
                            parts.Add(part);
                        }
                    }
                    // The marker is appended straight after each lane's last line, with no
                    // newline. The last lane gets none, so the lanes join as "// Else"
                    // alternatives.
                    for (var i = 0; i < parts.Count - 1; i ++) {
                        parts[i] = parts[i] + CONNECTOR;
                    }
                }
            }
            return parts;
        }

        /// <summary>
        /// Numbers the lanes from 1 in list order and joins them with newlines, each lane preceded
        /// by its "Lane = N" line. The first entry is read directly, so the list must not be empty.
        /// </summary>
        public static string BuildFormulaFromLanes(List<string> lanes) {
            List<string> result = new();
            int lane = 1;
            foreach (var part in lanes) {
                result.Add(LANE + lane++.ToString() + "\n" + part);
            }
            var toReturn = result[0];
            for (int i = 1; i < result.Count; ++i) {
                toReturn += "\n" + result[i];
            }
            return toReturn;
        }

        /// <summary>
        /// Joins edited parts back into one formula. Only the first part keeps the cumulative flag
        /// and the initialiser, the parts are separated by "// Else" lines, and exactly one "Result
        /// = Total" is placed at the very end.
        /// </summary>
        public static string BuildFullFormula(List<string> parts, bool isCumulative) {
            var result = string.Empty;
            var init = INIT_TOTAL + "\n";
            for (var i = 0; i < parts.Count; i++) {
                var part = parts[i];
                // A part counts as the first one as long as nothing has been written yet. If the
                // first part reduces to an empty string, the next part is handled as the first.
                // Here the cumulative line is rewritten, or added when absent, to match
                // isCumulative.
                if (result == string.Empty) {
                    if (part.Contains(CUMULATIVE_TRUE) && !isCumulative) {
                        part = part.Replace(CUMULATIVE_TRUE, CUMULATIVE_FALSE);
                    } else if (part.Contains(CUMULATIVE_FALSE) && isCumulative) {
                        part = part.Replace(CUMULATIVE_FALSE, CUMULATIVE_TRUE);
                    } else if (!part.Contains(CUMULATIVE_BASE)) {
                        if (isCumulative) {
                            part = CUMULATIVE_TRUE + "\n" + part;
                        } else {
                            part = CUMULATIVE_FALSE + "\n" + part;
                        }
                    }
                    // Removes the result line so that it can be placed once at the end. Any lane
                    // header is also dropped, so the joined text has no lane markers.
                    var tmp = part.Replace(RESULT, "");
                    tmp = RemoveLane(tmp).Trim();
                    result = tmp;
                } else {
                    // Later parts lose their own initialiser and result lines. Only the exact
                    // "Total = 0" followed by a newline is removed.
                    var tmp = part.Replace(init, "");
                    tmp = tmp?.Replace(RESULT, "");
                    result += CONNECTOR + "\n" + tmp;
                }
            }
            // Adds the closing result line when no part left one in place.
            if (result.IndexOf(RESULT) == -1) result = result + "\n" + RESULT;
            return result;
        }

        /// <summary>
        /// Removes the first line that starts with "Lane = " and leaves the rest, including the
        /// newline that followed it. Example: "Lane = 1\nTotal = 0" becomes "\nTotal = 0". Every
        /// occurrence of that exact line text is removed.
        /// </summary>
        public static string RemoveLane(string part) {
            string tmp = part;
            if (part.IsNotNullOrWhiteSpace() && part.Contains(LANE)) {
                var tmps = part.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // A part that holds only the header line, and no other non-empty line, is returned
                // unchanged.
                if (tmps.Length > 1) {
                    foreach (string item in tmps) {
                        if (item.StartsWith(LANE)) {
                            tmp = part.Replace(item, "");
                            break;
                        }
                    }
                }
            }
            return tmp;
        }
        #endregion Public Methods

        #region Helper Methods

        /// <summary>
        /// Decides a condition line split on single spaces. The trailing optional arguments do not
        /// take part in the evaluation. Lines of 1 to 3 or 6 tokens log an error and count as
        /// false.
        /// </summary>
        private static bool EvaluateConditionLine(string condition, decimal pieces, decimal weight, decimal mileage, decimal pieces1=0, decimal weight1=0, decimal mileage1=0) {
            var result = false;
            string[] pieces_ = condition.Split(' ');
            // Single comparison: tokens 1 to 3 are the quantity name, the comparison and the
            // value. A fifth token is ignored.
            if (pieces_.Length == 4 || pieces_.Length == 5)
                result = EvaluateCondition(pieces_[1], pieces_[2], pieces_[3], pieces, weight, mileage);
            else if (pieces_.Length == 7) {//Pieces ( * | / | - | + ) > 100.00
                // For seven tokens, token 1 is the quantity and tokens 4 and 5 are the comparison
                // and value. Tokens 2 and 3 are not applied, so only the modifier can change the
                // quantity before it is compared.
                result = EvaluateCondition(pieces_[1], pieces_[4], pieces_[5], pieces, weight, mileage);
            } else if (pieces_.Length >= 8) {
                // Two comparisons at tokens 1 to 3 and 5 to 7. Both are always evaluated. Token 4
                // joins them: "and" in any letter case means both must hold, and any other word
                // means either is enough.
                var cond1 = EvaluateCondition(pieces_[1], pieces_[2], pieces_[3], pieces, weight, mileage);
                var cond2 = EvaluateCondition(pieces_[5], pieces_[6], pieces_[7], pieces, weight, mileage);
                if (pieces_[4].ToLower() == "and")
                    result = cond1 && cond2;
                else
                    result = cond1 || cond2;
            } else {
                Logging.WriteLogLine("ERROR can't break the condition line into 4 or 8+ pieces: " + condition);
            }
            return result;
        }

        /// <summary>
        /// Same decision as EvaluateConditionLine, except that a seven-token line is not recognised
        /// and is logged as an error.
        /// </summary>
        private static bool EvaluateConditionLine_V1(string condition, decimal pieces, decimal weight, decimal mileage) {
            var result = false;
            string[] pieces_ = condition.Split(' ');
            if (pieces_.Length == 4 || pieces_.Length == 5)
                result = EvaluateCondition(pieces_[1], pieces_[2], pieces_[3], pieces, weight, mileage);
            else if (pieces_.Length >= 8) {
                var cond1 = EvaluateCondition(pieces_[1], pieces_[2], pieces_[3], pieces, weight, mileage);
                var cond2 = EvaluateCondition(pieces_[5], pieces_[6], pieces_[7], pieces, weight, mileage);
                if (pieces_[4].ToLower() == "and")
                    result = cond1 && cond2;
                else
                    result = cond1 || cond2;
            } else {
                Logging.WriteLogLine("ERROR can't break the condition line into 4 or 8+ pieces: " + condition);
            }
            return result;
        }

        /// <summary>
        /// Compares one named quantity with a number. The comparisons supported are &gt;, &gt;=, =,
        /// &lt;= and &lt;, and the names must be exactly "Pieces", "Weight" or "Mileage". An
        /// unknown name or comparison yields false.
        /// </summary>
        private static bool EvaluateCondition(string pricingObject, string condition, string stringValue, decimal pieces, decimal weight, decimal mileage) {
            var result = false;
            // The modifier changes only the parameter copy of the tested quantity. Example: with
            // modifier "*" and value 2, a weight of 60 is compared as 120, so "Weight > 100"
            // holds. Requiring a value above zero also keeps "/" from dividing by zero here.
            if(PricingObjectModifierValue > 0 && PricingObjectModifier.IsNotNullOrWhiteSpace()) {
                switch(pricingObject) {
                    case "Pieces":
                        pieces = Modify(pieces);
                        break;
                    case "Weight":
                        weight = Modify(weight);
                        break;
                    case "Mileage":
                        mileage = Modify(mileage);
                        break;
                }
            }
            // A value that does not parse is logged and makes the condition false.
            if (decimal.TryParse(stringValue, out decimal val)) {
                switch (condition) {
                    case ">":
                        switch (pricingObject) {
                            case "Pieces":
                                result = pieces > val;
                                break;
                            case "Weight":
                                result = weight > val;
                                break;
                            case "Mileage":
                                result = mileage > val;
                                break;
                        }
                        break;
                    case ">=":
                        switch (pricingObject) {
                            case "Pieces":
                                result = pieces >= val;
                                break;
                            case "Weight":
                                result = weight >= val;
                                break;
                            case "Mileage":
                                result = mileage >= val;
                                break;
                        }
                        break;
                    case "=":
                        switch (pricingObject) {
                            case "Pieces":
                                result = pieces == val;
                                break;
                            case "Weight":
                                result = weight == val;
                                break;
                            case "Mileage":
                                result = mileage == val;
                                break;
                        }
                        break;
                    case "<=":
                        switch (pricingObject) {
                            case "Pieces":
                                result = pieces <= val;
                                break;
                            case "Weight":
                                result = weight <= val;
                                break;
                            case "Mileage":
                                result = mileage <= val;
                                break;
                        }
                        break;
                    case "<":
                        switch (pricingObject) {
                            case "Pieces":
                                result = pieces < val;
                                break;
                            case "Weight":
                                result = weight < val;
                                break;
                            case "Mileage":
                                result = mileage < val;
                                break;
                        }
                        break;
                }
            } else {
                Logging.WriteLogLine("ERROR Can't convert : " + stringValue);
            }

            return result;
        }

        /// <summary>
        /// Prices one Total line split on spaces. Three tokens, such as "Total = 12.50", give that
        /// number. Seven tokens go to the simple parser, and more than seven to the complex one. In
        /// result-value mode only the three-token form counts, and other token counts give 0.
        /// </summary>
        private static decimal CalculateResult(string formula, decimal pieces, decimal weight, decimal mileage, bool isResultValueChecked) {
            decimal result = 0;

            var results = formula.Split(' ');
            if (results.Length == 3) {
                if (decimal.TryParse(results[2].Trim(), out decimal val))
                    result = val;
                else
                    Logging.WriteLogLine("ERROR This isn't a number: " + results[2].Trim());
            } else if (!isResultValueChecked) {
                if (results.Length == 7)//like this [Total +(+(Mileage*1)] = +(+(100.00*1.00000) + +(100.00*1.00000))
                    result = CalculateResultSimple(results, pieces, weight, mileage);
                else if (results.Length > 7)
                    result = CalculateResultComplex(results, pieces, weight, mileage);
            }
            // Negative prices are clamped to zero, so a subtraction can lower a tier's price but
            // never below nothing.
            if (result < 0) {
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Seven-token form: token 2 is a base amount, and tokens 4 to 6 are a quantity, an
        /// operator and a number. The base is always added, whatever token 3 says. Example: "Total
        /// = 10 + Weight * 0.5" with weight 200 gives 10 + 100 = 110.
        /// </summary>
        private static decimal CalculateResultSimple(string[] parts, decimal pieces, decimal weight, decimal mileage) {
            decimal previousValue = 0;
            decimal result = 0;
            // If the base does not parse, the whole line prices at 0. If the factor does not
            // parse, only the base is returned. A "/" with a zero factor throws
            // DivideByZeroException.
            if (decimal.TryParse(parts[2].Trim(), out decimal total)) {
                result = total;
                if (decimal.TryParse(parts[6], out total)) {
                    var pieces_ = parts[4];
                    var op = parts[5];
                    switch (op) {
                        case "*":
                            switch (pieces_) {
                                case "Pieces":
                                    previousValue = pieces * total;
                                    break;
                                case "Weight":
                                    previousValue = weight * total;
                                    break;
                                case "Mileage":
                                    previousValue = mileage * total;
                                    break;
                            }
                            break;
                        case "+":
                            switch (pieces_) {
                                case "Pieces":
                                    previousValue = pieces + total;
                                    break;
                                case "Weight":
                                    previousValue = weight + total;
                                    break;
                                case "Mileage":
                                    previousValue = mileage + total;
                                    break;
                            }
                            break;
                        case "/":
                            switch (pieces_) {
                                case "Pieces":
                                    previousValue = pieces / total;
                                    break;
                                case "Weight":
                                    previousValue = weight / total;
                                    break;
                                case "Mileage":
                                    previousValue = mileage / total;
                                    break;
                            }
                            break;
                        case "-":
                            switch (pieces_) {
                                case "Pieces":
                                    previousValue = pieces - total;
                                    break;
                                case "Weight":
                                    previousValue = weight - total;
                                    break;
                                case "Mileage":
                                    previousValue = mileage - total;
                                    break;
                            }
                            break;
                    }
                } else
                    Logging.WriteLogLine("ERROR This isn't a number: " + parts[6].Trim());
            } else
                Logging.WriteLogLine("ERROR This isn't a number: " + parts[2].Trim());
            // An unknown operator or quantity name leaves the term at 0, so only the base is
            // returned.
            result += previousValue;
            return result;
        }

        /// <summary>
        /// Parses bracketed expressions by their token positions. Operators are applied left to
        /// right as grouped, with no precedence, and the result is added to the base number in
        /// token 2. The quantity name is read by cutting one or two leading characters from its
        /// token, so the number of opening brackets must match exactly.
        /// </summary>
        private static decimal CalculateResultComplex(string[] parts, decimal pieces, decimal weight, decimal mileage) {
            decimal previousValue = 0;
            decimal result = 0;
            if (decimal.TryParse(parts[2].Trim(), out decimal val)) {
                result = val;
            } else
                Logging.WriteLogLine("ERROR This isn't a number: " + parts[2].Trim());

            // Token 4 without "((" means the first group is a single bracket. Token counts other
            // than the ones handled below leave only the base amount.
            if (parts[4].IndexOf("((") == -1) {
                //single double
                switch (parts.Length) {
                    // Nine tokens: "(Q op n) op2 n2". Example: "Total = 10 + (Weight * 0.5) + 5"
                    // with weight 200 gives (100 + 5) + 10 = 115.
                    case 9: {
                            var pricingObject = parts[4].Substring(1);
                            var op = parts[5];
                            var value = parts[6].Replace(")", "");
                            if (decimal.TryParse(value, out val)) {
                                previousValue = CalcPiecesWeightMileage(pricingObject, pieces, weight, mileage, op, val);
                                Logging.WriteLogLine("DEBUG answer: " + previousValue.ToString());
                                op = parts[7];
                                value = parts[8].Trim();
                                if (decimal.TryParse(value, out val))
                                    previousValue = SimpleCalc(previousValue, op, val);
                            }
                            break;
                        }
                    // Eleven tokens: two bracketed terms joined by token 7. Example: "Total = 0 +
                    // (Weight * 0.5) + (Pieces * 2)" with weight 200 and pieces 3 gives 100 + 6 =
                    // 106.
                    case 11: {
                            var pricingObject = parts[4].Substring(1);
                            var op = parts[5];
                            var value = parts[6].Replace(")", "");
                            if (decimal.TryParse(value, out val)) {
                                previousValue = CalcPiecesWeightMileage(pricingObject, pieces, weight, mileage, op, val);
                                pricingObject = parts[8].Substring(1);
                                op = parts[9];
                                value = parts[10].Replace(")", "");
                                if (decimal.TryParse(value, out val)) {
                                    decimal tmpValue = CalcPiecesWeightMileage(pricingObject, pieces, weight, mileage, op, val);
                                    op = parts[7];
                                    previousValue = SimpleCalc(previousValue, op, tmpValue);
                                }
                            }
                        }
                        break;
                    // Thirteen tokens: a single-bracket term, then token 7, then a double-bracket
                    // term "((Q op n) op n)". The inner pair is worked out first, and then
                    // combined with the first term.
                    case 13: {
                            string pricingObject = parts[4].Substring(1);
                            string op = parts[5];
                            string value = parts[6].Replace(")", "");
                            if (decimal.TryParse(value, out val)) {
                                previousValue = CalcPiecesWeightMileage(pricingObject, pieces, weight, mileage, op, val);
                                pricingObject = parts[8].Substring(2);
                                op = parts[9];
                                value = parts[10].Replace(")", "");
                                if (decimal.TryParse(value, out val)) {
                                    decimal tmpValue = CalcPiecesWeightMileage(pricingObject, pieces, weight, mileage, op, val);
                                    op = parts[11];
                                    value = parts[12].Replace(")", "");
                                    if (decimal.TryParse(value, out val)) {
                                        tmpValue = SimpleCalc(tmpValue, op, val);
                                        op = parts[7];
                                        previousValue = SimpleCalc(previousValue, op, tmpValue);
                                    }
                                }
                            }
                        }
                        break;
                }
            } else {
                //double double
                switch (parts.Length) {
                    // Thirteen tokens with a double-bracket start: "((Q op n) op n)", then token
                    // 9, then a single-bracket term.
                    case 13: {
                            string pricingObject = parts[4].Substring(2);
                            string op = parts[5];
                            string value = parts[6].Replace(")", "");
                            if (decimal.TryParse(value, out val)) {
                                previousValue = CalcPiecesWeightMileage(pricingObject, pieces, weight, mileage, op, val);
                                op = parts[7];
                                value = parts[8].Replace(")", "");
                                if (decimal.TryParse(value, out val)) {
                                    previousValue = SimpleCalc(previousValue, op, val);
                                    pricingObject = parts[10].Substring(1);
                                    op = parts[11];
                                    value = parts[12].Replace(")", "");
                                    if (decimal.TryParse(value, out val)) {
                                        decimal tmpValue = CalcPiecesWeightMileage(pricingObject, pieces, weight, mileage, op, val);
                                        op = parts[9];
                                        previousValue = SimpleCalc(previousValue, op, tmpValue);
                                    }
                                }
                            }
                        }
                        break;
                    // Fifteen tokens: two double-bracket terms joined by token 9. Each term is
                    // worked out left to right before they are combined.
                    case 15: {
                            string pricingObject = parts[4].Substring(2);
                            string op = parts[5];
                            string value = parts[6].Replace(")", "");
                            if (decimal.TryParse(value, out val)) {
                                previousValue = CalcPiecesWeightMileage(pricingObject, pieces, weight, mileage, op, val);
                                op = parts[7];
                                value = parts[8].Replace(")", "");
                                if (decimal.TryParse(value, out val)) {
                                    previousValue = SimpleCalc(previousValue, op, val);
                                    pricingObject = parts[10].Substring(2);
                                    op = parts[11];
                                    value = parts[12].Replace(")", "");
                                    if (decimal.TryParse(value, out val)) {
                                        decimal tmpValue = CalcPiecesWeightMileage(pricingObject, pieces, weight, mileage, op, val);
                                        op = parts[13];
                                        value = parts[14].Replace(")", "");
                                        if (decimal.TryParse(value, out val)) {
                                            tmpValue = SimpleCalc(tmpValue, op, val);
                                            op = parts[9];
                                            previousValue = SimpleCalc(previousValue, op, tmpValue);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            // When a value fails to parse partway through, the terms computed up to that point are
            // still added to the base.
            result += previousValue;
            return result;
        }

        /// <summary>
        /// Applies an operator between a named quantity and a number. An unknown operator or name
        /// gives 0, and "/" with a zero value throws DivideByZeroException.
        /// </summary>
        private static decimal CalcPiecesWeightMileage(string pricingObject, decimal pieces, decimal weight, decimal mileage, string op, decimal value) {
            decimal result = 0;
            switch (op) {
                case "*":
                    switch (pricingObject) {
                        case "Pieces":
                            result = pieces * value;
                            break;
                        case "Weight":
                            result = weight * value;
                            break;
                        case "Mileage":
                            result = mileage * value;
                            break;
                    }
                    break;
                case "+":
                    switch (pricingObject) {
                        case "Pieces":
                            result = pieces + value;
                            break;
                        case "Weight":
                            result = weight + value;
                            break;
                        case "Mileage":
                            result = mileage + value;
                            break;
                    }
                    break;
                case "/":
                    switch (pricingObject) {
                        case "Pieces":
                            result = pieces / value;
                            break;
                        case "Weight":
                            result = weight / value;
                            break;
                        case "Mileage":
                            result = mileage / value;
                            break;
                    }
                    break;
                case "-":
                    switch (pricingObject) {
                        case "Pieces":
                            result = pieces - value;
                            break;
                        case "Weight":
                            result = weight - value;
                            break;
                        case "Mileage":
                            result = mileage - value;
                            break;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Combines two numbers. An unknown operator returns the first number unchanged, and "/" by
        /// zero throws DivideByZeroException.
        /// </summary>
        private static decimal SimpleCalc(decimal previous, string op, decimal value) {
            decimal result = previous;
            switch (op) {
                case "*":
                    result *= value;
                    break;
                case "+":
                    result += value;
                    break;
                case "/":
                    result /= value;
                    break;
                case "-":
                    result -= value;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Applies the shared static modifier to a value. An unset or unknown operator returns the
        /// value unchanged. Example: modifier "+" with value 5 turns 10 into 15.
        /// </summary>
        internal static decimal Modify(decimal valueToModify) {
            decimal response = 0;
            switch(PricingObjectModifier) {
                case "*":
                    response = valueToModify * PricingObjectModifierValue;
                    break;
                case "+":
                    response = valueToModify + PricingObjectModifierValue;
                    break;
                case "/":
                    response = valueToModify / PricingObjectModifierValue;
                    break;
                case "-":
                    response = valueToModify - PricingObjectModifierValue;
                    break;
                default:
                    response = valueToModify;
                    break;
            }

            return response;
        }
        #endregion Helper Methods
    }
}
