/*
 * Evaluates a charge formula for given pieces, weight and field values and returns a decimal
 * amount, or 0 when nothing applies. A multi-line formula is cut at each "Else" into segments, and
 * each segment's If lines gate its Total lines. The first segment giving a positive amount wins,
 * while a one-line formula is read as a single expression. Every expression is split on single
 * spaces and read by token count and position, so spacing decides which branch handles it. A
 * number that fails to parse is logged and skipped, and an unknown name or comparison contributes
 * 0 or false.
 */
using System.Collections.Generic;
using System.Linq;

namespace ViewModels.ChargesWizard
{
   public static class EvaluateChargeFormulaHelper
   {
      #region const

      /// <summary>
      /// These are the exact texts BreakFormulaIntoParts checks for: a segment not starting with
      /// INIT_TOTAL gets it prepended, and one not containing RESULT gets it appended. CONNECTOR is
      /// the case-sensitive word formulas are split on.
      /// </summary>
      private static readonly string INIT_TOTAL = "Total = 0";
      private static readonly string RESULT = "Result = Total";
      private static readonly string CONNECTOR = "Else";

      #endregion
      #region access
      /// <summary>
      /// Routes on whether the formula contains a newline: multi-line text is evaluated segment by
      /// segment in order, and one-line text goes straight to CalculateResultSimple.
      /// </summary>
      public static decimal EvaluateFullFormula(string formula, decimal pieces, decimal weight, decimal field) {
         decimal result = 0;
         if(formula.Contains("\n")) {
            // if there are new lines, there must be some "IF", "ELSE" and "TOTAL" in there;
            // we must evaluate the formula into batches
            // if at the end there's nothing that answer to the conditions, we return zero
            List<string> batches = BreakFormulaIntoParts(formula);
            foreach(string batch in batches) {
               result = EvaluateFormulaPiece(batch, pieces, weight, field);
               // Only a positive amount stops the loop, so a segment that applies but prices at 0
               // falls through to the next one. When no segment is positive, the last segment's
               // result is returned, even if it is 0 or negative.
               if(result>0) {
                  break;
               }
            }
         }
         else {
            // it's straight math "2*(3+4)+5"
            string[] pcs = formula.Split(' ');
            // Only 5 or 7 space-separated tokens give an amount here, and any other count returns
            // 0. For example, "Total = Pieces * 40" is 5 tokens and with pieces 3 yields 120.
            result = CalculateResultSimple(pcs, pieces, weight, field);
         }
         return result;
      }

      /// <summary>
      /// Walks one segment line by line but skips the first line, which in segments from
      /// BreakFormulaIntoParts is "Total = 0". Lines are matched by case-insensitive prefix after
      /// trimming, so indentation does not matter. An If line sets the gate for the Total lines
      /// after it. A Total line while the gate is open replaces result with that line's value
      /// rather than adding to it. Lines starting with anything else, such as "Result = Total", are
      /// ignored.
      /// </summary>
      public static decimal EvaluateFormulaPiece(string formula, decimal pieces, decimal weight, decimal field) {
         decimal result = 0;
         bool valid = true;

         string[] pcs = formula.Split('\n');
         // A segment with no If line is a bare Else branch, reached only when the branches before
         // it gave nothing, so its Total lines count as they are.
         for(int i = 1; i<pcs.Length; i++) {
            string piece = pcs[i].Trim();
            if(piece.ToLower().StartsWith("if")) {
               valid = EvaluateConditionLine(piece, pieces, weight, field);
            }
            else if(piece.ToLower().StartsWith("total")) {
               if(valid) result = CalculateResult(piece, pieces, weight, field);
               else {
                  Utils.Windows.Logging.WriteLogLine("DEBUG Condition was false");
                  // Stopping here leaves result at 0 unless an earlier Total line in this segment
                  // was priced, and a 0 makes EvaluateFullFormula try the next segment.
                  break;
               }
            }
         }
         return result;
      }

      // we get, for example:
      
      //          0:  Total = 0
      //          1:   If Pieces > 20
      //          2:      Total = Total + 35.00
      //          3:      Result = Total
      //          4:   Else 
      //          5:      Total = Total + 220.00
      //          6:      Result = Total
      
      //          0:  Total = 0
      //          1:   If Pieces > 10 and Weight >= 200
      //          2:      Total = Total + 200.00
      //          3:      Result = Total
      //          4:   Else 
      //          5:      Total = Total + 20.00
      //          6:      Result = Total
      // or:
      //          0:  Total = 0
      //          1:    If Weight >= 530 or (Pieces * 6000 / 48000 ) >= 530
      //          2:      Total = Total + 39.75
      //          3:      Result = Total
      //          4:    Else 
      //          5:      Total = Total + 00.00
      //          6:      Result = Total
      // we return:
      //          0:  Total = 0
      //          1:   If Pieces > 20
      //          2:      Total = Total + 35.00
      //          3:      Result = Total
      // or:
      //          0:  Total = 0
      //          1:   If Pieces > 10 and Weight >= 200
      //          2:      Total = Total + 200.00
      //          3:      Result = Total
      // or:
      //          0:  Total = 0
      //          1:    If Weight >= 530 or (Pieces * 6000 / 48000 ) >= 530
      //          2:      Total = Total + 39.75
      //          3:      Result = Total
      public static List<string> BreakFormulaIntoParts(string formula) {
         List<string> list = new List<string>();
         Utils.Windows.Logging.WriteLogLine("DEBUG formula: " + formula);
         // Splitting on the bare word cuts at every occurrence of "Else" in the text, and a
         // formula without it stays one segment.
         string[] subformulas = formula.Split(new string[] { CONNECTOR },System.StringSplitOptions.None);
         foreach(string sub in subformulas) {
            string subs = sub.Trim();
            // After an Else, a trimmed segment begins with its Total line, so "Total = 0" is put
            // in front. This keeps the first line, which EvaluateFormulaPiece skips, a line that
            // carries no price.
            if(!subs.StartsWith(INIT_TOTAL)) subs = INIT_TOTAL+"\n"+subs;
            if(!subs.Contains(RESULT))       subs =      subs+"\n"+RESULT;
            Utils.Windows.Logging.WriteLogLine("DEBUG segment: " + subs);
            list.Add(subs);
         }
         return list;
      }
      #endregion
      #region utilities
      /// <summary>
      /// Splits an If line on single spaces. Four tokens are one comparison: "If Pieces &gt; 20"
      /// compares pieces with 20. Eight tokens are two comparisons joined by token 4, where "and"
      /// in any case needs both and any other word needs either. With pieces 12 and weight 150, "If
      /// Pieces &gt; 10 and Weight &gt;= 200" is true and false, so false. Any other count,
      /// including one changed by doubled spaces, logs an error and returns false.
      /// </summary>
      private static bool EvaluateConditionLine(string condition, decimal pieces, decimal weight, decimal field) {
         bool retn = false;

         string[] pieces1so = condition.Split(' ');
         if(pieces1so.Length==4) {
            retn = EvaluateCondition(pieces1so[1], pieces1so[2], pieces1so[3], 
               pieces,weight,field);
         }
         else if(pieces1so.Length==8) { // there's two conditions in that line
            bool a = EvaluateCondition(pieces1so[1], pieces1so[2], pieces1so[3], 
               pieces, weight, field);
            bool b = EvaluateCondition(pieces1so[5], pieces1so[6], pieces1so[7], 
               pieces, weight, field);
            retn = (pieces1so[4].ToLower()=="and" ? a&&b : a||b);
         }
         else Utils.Windows.Logging.WriteLogLine("ERROR can't break the condition line into 4 or 8 pieces: " + condition);
         return retn;
      }

      /// <summary>
      /// Compares one pricing value with a parsed constant. The name must be exactly Pieces, Weight
      /// or Field, and the operator one of &gt;, &gt;=, =, &lt;= or &lt;; otherwise the result
      /// stays false. A constant that fails to parse is logged and also gives false.
      /// </summary>
      private static bool EvaluateCondition(string pricingObject, string condition, string stringValue,
         decimal pieces, decimal weight, decimal field) {
         bool result = false;
         if(decimal.TryParse(stringValue, out decimal value)) {
            Utils.Windows.Logging.WriteLogLine("DEBUG Found value: " + value);
            switch(condition) {
               case ">": {
                     switch(pricingObject) {
                        case "Pieces": result = pieces>value; break;
                        case "Weight": result = weight>value; break;
                        case "Field":  result = field >value; break;
                     }
                     break;
                  }
               case ">=": {
                     switch(pricingObject) {
                        case "Pieces": result = pieces>=value; break;
                        case "Weight": result = weight>=value; break;
                        case "Field":  result = field >=value; break;
                     }
                     break;
                  }
               case "=": {
                     switch(pricingObject) {
                        case "Pieces": result = pieces ==value; break;
                        case "Weight": result = weight ==value; break;
                        case "Field":  result = field  ==value; break;
                     }
                     break;
                  }
               case "<=": {
                     switch(pricingObject) {
                        case "Pieces": result = pieces <=value; break;
                        case "Weight": result = weight <=value; break;
                        case "Field":  result = field  <=value; break;
                     }
                     break;
                  }
               case "<": {
                     switch(pricingObject) {
                        case "Pieces": result = pieces<value; break;
                        case "Weight": result = weight<value; break;
                        case "Field":  result = field <value; break;
                     }
                     break;
                  }
            }
         }
         else Utils.Windows.Logging.WriteLogLine("ERROR Can't convert : " + stringValue);

         return result;
      }

      // we can have two types:

      // Total = Total + 40*(Pieces/10-2) + 240.0
      // Total = 40*(Pieces/10-2) + 240.0
      // 1, 2, 3, 4, 5, 6, 7, 8,9, 10   <- will be broken into these pieces
      // 2: Total
      // 3: +
      // 4: 40
      // 5: Pieces
      // 6: *
      // 7: (Pieces/10-2)
      // 8: 
      // 9:
      // 5: 240.00
      // Total = Total + 40*(Pieces/10-2) + 20*(Weight/100-2) + 130.0
      // 1, 2, 3, 4, 5, 6, 7, 8,9, 10,11,12,13 <- will be broken into these pieces
      // 2: Total
      // 3: +
      // 4: 40
      // 5: Pieces
      // 6: *
      // 7: (Pieces/10-2)
      // 8: +
      // 9: 20
      // 10:weight
      // 11:*
      // 12:(Weight/100-2)
      // 13:+
      private static decimal CalculateResult(string formula, decimal pieces, decimal weight, decimal field) {
         decimal result = 0;
         // Dispatch is by token count alone: 5 or 7 tokens go to the simple reader, 8 or more go
         // to the complex one, and 6 or fewer than 5 return 0.
         string[] pcs = formula.Split(' ');
         // we just need to get the pieces pattern "+ Pieces - ..."
         if(pcs.Length==7 || pcs.Length==5) result = CalculateResultSimple(pcs, pieces, weight, field);
         else if(pcs.Length>7) result = CalculateResultComplex(pcs, pieces, weight, field);
         return result;
      }

      private static decimal CalculateResultSimple(string[] pcs, 
         decimal pieces, decimal weight, decimal field) {
         decimal result = 0;

         // we can have two types:
         // Total = Total + 40*(Pieces/10-2) + 240.0
         // Total = 40*(Pieces/10-2) + 240.0
         // 1, 2, 3, 4, 5, 6, 7, 8,9, 10   <- will be broken into these pieces
         // 2: Total
         // 3: +
         // 4: 40
         // 5: Pieces
         // 6: *
         // 7: (Pieces/10-2)
         // 8: 
         // 9:
         // 5: 240.00

         // we just need to get the pieces pattern "+ Pieces - ..."
         switch(pcs.Length) {
            // Five tokens are read as "name op number"; pcs[0] and pcs[1] are not read, and the
            // name in pcs[2] must be Pieces, Weight or Field for PerformOperation to return
            // anything but 0.
            case 5: {
                  if(decimal.TryParse(pcs[4], out decimal value)) {
                     // Total = 40*(Pieces/10-2) + 240.0
                     // 1, 2, 3, 4, 5
                     //     3: *
                     //     2: Pieces
                     //     4: 40
                     // +   5: 240.00

                     result = PerformOperation(pcs[2].Trim(), pcs[3].Trim(),
                        pieces, weight, field, value);
                  }
                  else Utils.Windows.Logging.WriteLogLine("ERROR This isn't a number: " + pcs[4].Trim());
                  break;
               }
            // Seven tokens are read as "(name op number) op2 number2". Brackets are stripped from
            // pcs[2] and pcs[4], the bracket is computed first, and then pcs[5] applies pcs[6] to
            // that answer. For example, "Total = (Pieces / 10) + 240" with pieces 30 gives 30 / 10
            // = 3, then 3 + 240 = 243. The second call passes pricingObject again only so that
            // PerformOperation takes a known-name branch.
            case 7: {
                  string pricingObject = pcs[2].Trim().Replace("(", "");
                  string op = pcs[3].Trim();
                  string stringValue = pcs[4].Trim().Replace(")", "");
                  if(decimal.TryParse(stringValue, out decimal value)) {
                     // Total = Total + 40*(Pieces/10-2) + 240.0
                     // 1, 2, 3, 4, 5, 6, 7
                     //     3: *
                     //     2: Pieces                    +5 = +7
                     //     4: 40                        +2 = +4
                     //     5: value              
                     //     6: +
                     // +   7: 240.00
                     decimal answer = PerformOperation(pricingObject, op,
                           pieces, weight, field, value);

                     if(decimal.TryParse(pcs[6], out value)) {
                        result = PerformOperation(pricingObject, pcs[5].Trim(),
                           pieces, weight, field, value, answer);
                     }
                     else Utils.Windows.Logging.WriteLogLine("ERROR This isn't a number: " + pcs[6].Trim());
                  }
                  else Utils.Windows.Logging.WriteLogLine("ERROR This isn't a number: " + stringValue);
                  break;
               }
         }
         return result;
      }

      /// <summary>
      /// Applies op between a left operand and value through SimpleCalc, and an unknown name
      /// returns 0. newCountForCalc defaults to -1, which means the named pricing value is the left
      /// operand. Any other number, including 0, becomes the left operand instead, and the name
      /// then only selects the branch.
      /// </summary>
      private static decimal PerformOperation(string pricingObject, string op,
         decimal pieces, decimal weight, decimal field, decimal value, decimal newCountForCalc = -1) {
         decimal result = 0;
         switch(pricingObject) {
            case "Pieces": {
                  result = newCountForCalc==-1 ? SimpleCalc(pieces,op,value) : SimpleCalc(newCountForCalc,op,value);
                  break;
               }
            case "Weight": {
                  result = newCountForCalc==-1 ? SimpleCalc(weight,op,value): SimpleCalc(newCountForCalc,op,value);
                  break;
               }
            case "Field": {
                  result = newCountForCalc==-1 ? SimpleCalc(field,op,value) : SimpleCalc(newCountForCalc,op,value);
                  break;
               }
         }
         return result;
      }

      /// <summary>
      /// Reads a long Total line by fixed token positions and chooses the layout from two facts:
      /// whether pcs[4] contains "((" and the token count. Without "((" it handles 9, 11 and 13
      /// tokens, and with it 13 and 15; any other count gives only the addon. pcs[3] is never read,
      /// and the field value arrives as mileage. Once a constant fails to parse, the steps after it
      /// are skipped and result keeps whatever it held at that point.
      /// </summary>
      private static decimal CalculateResultComplex(string[] pcs, decimal pieces, decimal weight, decimal mileage) {
         // we can have two types:
         // Total = Total + 40*(Pieces/10-2) + 20*(Weight/100-2) + 130.0
         // 1, 2, 3, 4, 5, 6, 7, 8,9, 10,11,12,13 <- will be broken into these pieces
         // 2: Total
         // 3: +
         // 4: 40
         // 5: Pieces
         // 6: *
         // 7: (Pieces/10-2)
         // 8: +
         // 9: 20
         // 10:weight
         // 11:*
         // 12:(Weight/100-2)
         // 13:+

         // we need:
         // 40     and *
         // (Pieces/10-2)

         decimal result = 0;
         decimal addon  = 0;


         // pcs[2] is the token after "=". In "Total = Total + ..." it is the word Total, which
         // fails to parse, logs an error and leaves addon at 0. A number there, as in "Total = 5 +
         // ...", is added to the final result.
         if(decimal.TryParse(pcs[2].Trim(), out decimal temp)) {
            addon = temp;
         }
         else {
            Utils.Windows.Logging.WriteLogLine("ERROR This isn't a number: " + pcs[2].Trim());
         }

         // Selects the layout family: "((" in pcs[4] marks a nested first term such as "((Pieces",
         // whose two leading characters are cut off later.
         int dollars = pcs[4].IndexOf("((")==-1 ? 0 : 1; // 4 : 5

         if(dollars == 0) {
            string pricingObject;
            string op;
            string stringValue;

            switch(pcs.Length) {
               // For example, "Total = Total + (Pieces * 40) + 240" with pieces 3 works as
               // follows: "(Pieces" loses its bracket, 3 * 40 = 120, and then pcs[7] "+" with
               // pcs[8] 240 gives 360.
               case 9: {
                     // Total = Total + 40*(Pieces/10-2) + 20*(Weight/100-2) + 130.0
                     // 1, 2, 3, 4, 5, 6, 7, 8,9          <- will be broken into these pieces
                     //     (index 4) 5:Pieces ✓
                     //     (index 5) 6:*      ✓
                     // +   (index 6) 4:40     ✓
                     //   7:+
                     //     8:weight ✓
                     //     9:*      ✓
                     //     (index 10)10:20    ✓ ✓

                     pricingObject = pcs[4].Substring(1);
                     op = pcs[5];
                     stringValue = pcs[6].Replace(")", "");
                     if(decimal.TryParse(stringValue, out temp)) {
                        result = CalcPiecesWeightField(pricingObject,
                           pieces, weight, mileage,
                           op, temp);

                        Utils.Windows.Logging.WriteLogLine("DEBUG answer: " + result);

                        op = pcs[7];
                        stringValue = pcs[8].Trim();
                        // If the trailing constant does not parse, the bracket's value is returned
                        // on its own, with no log line.
                        if(decimal.TryParse(stringValue, out temp))
                           result = SimpleCalc(result, op, temp);
                     }
                     break;
                  }
               // Two bracketed terms each lose one leading bracket, are priced separately and are
               // then joined by pcs[7]. For example, "Total = Total + (Pieces * 40) + (Weight *
               // 2)" with pieces 3 and weight 10 gives 120 + 20 = 140.
               case 11: {
                     // Total = Total + 40*(Pieces/10-2) + 20*(Weight/100-2) + 130.0
                     // 1, 2, 3, 4, 5, 6, 7, 8,9,10,11    <- will be broken into these pieces
                     //     (index 4) 5:Pieces ✓
                     //     (index 5) 6:*      ✓
                     // +   (index 6) 4:40     ✓
                     //   7:+
                     // +   (index 8) 8:weight ✓
                     //     (index 9) 9:*      ✓
                     //     (index 10)10:20    ✓
                     pricingObject = pcs[4].Substring(1);
                     op = pcs[5];
                     stringValue = pcs[6].Replace(")", "");
                     if(decimal.TryParse(stringValue, out temp)) {
                        result = 
                           CalcPiecesWeightField(pricingObject,pieces, weight, mileage,
                           op, temp);

                        pricingObject = pcs[8].Substring(1);  
                        op            = pcs[9];               
                        stringValue   = pcs[10].Replace(")",""); 
                        if(decimal.TryParse(stringValue, out temp)) {
                           decimal a2 = CalcPiecesWeightField(pricingObject,pieces, weight, mileage,
                              op, temp);

                           op = pcs[7];
                           result = SimpleCalc(result, op, a2);
                        }
                     }
                     break;
                  }
               // The second term must start with two characters to drop, as in "((Pieces / 10) *
               // 30)". Its bracket is priced, pcs[11] applies pcs[12] to it, and pcs[7] joins it
               // to the first term. With pieces 20, "Total = Total + (Pieces * 30) + ((Pieces /
               // 10) * 30)" gives 600 + 2 * 30 = 660.
               case 13: {
                     // Total = Total + pieces*30 + pieces/10*30 + 60(table) + 10(default)
                     // 1, 2, 3, 4, 5, 6, 7, 8,9,10,11,12,13    <- will be broken into these pieces
                     //     (index 4)5:Pieces ✓
                     //     (index 5)6:*      ✓
                     // +   (index 6)4:30     ✓
                     //   7:+
                     //   8:Pieces                              ✓
                     //     (index 9)9:/      ✓                 
                     // (+)(index 10)10:10    ✓ (this one is different)
                     //   11:*
                     //     (index 12)12:30   ✓

                     pricingObject = pcs[4].Substring(1);
                     op = pcs[5];
                     stringValue = pcs[6].Replace(")", "");
                     if(decimal.TryParse(stringValue, out temp)) {
                        result = CalcPiecesWeightField(pricingObject,
                           pieces, weight, mileage,
                           op, temp);

                        pricingObject = pcs[8].Substring(2); // hoping we have no pending trailing spaces
                        op            = pcs[9];              // a space in between will throw an error
                        stringValue   = pcs[10].Replace(")",""); 
                        if(decimal.TryParse(stringValue, out temp)) {
                           decimal a2 = CalcPiecesWeightField(pricingObject,
                              pieces, weight, mileage,
                              op, temp);

                           op = pcs[11];
                           stringValue = pcs[12].Replace(")", "");
                           if(decimal.TryParse(stringValue, out temp)) {
                              a2 = SimpleCalc(a2, op, temp);

                              op = pcs[7];
                              result = SimpleCalc(result, op, a2);
                           }
                        }
                     }
                     break;
                  }
            }
         }
         else {
            string pricingObject;
            string op;
            string stringValue;

            switch(pcs.Length) {
               // Here the first term is nested: pcs[7] and pcs[8] finish it, and then the second
               // term, with one bracket dropped, is joined by pcs[9]. For example, "Total = Total
               // + ((Pieces / 10) - 2) + (Weight * 20)" with pieces 30 and weight 5 gives 3 - 2 =
               // 1, then 1 + 100 = 101.
               case 13: {
                     // Total = Total + 40*(Pieces/10-2) + 20*(Weight/100-2) + 130.0
                     // 1, 2, 3, 4, 5, 6, 7, 8,9,10,11,12,13    <- will be broken into these pieces
                     //     (index 4) 5:Pieces ✓
                     //     (index 5) 6:*      ✓
                     // +   (index 6) 4:40     ✓
                     //   7:+
                     //     8:weight ✓
                     //     9:*      ✓
                     //     (index 10)10:20    ✓
                     // (+) 11:+               ✓
                     //     12:300

                     pricingObject = pcs[4].Substring(2);
                     op = pcs[5];
                     stringValue = pcs[6].Replace(")", "");
                     if(decimal.TryParse(stringValue, out temp)) {
                        result = CalcPiecesWeightField(pricingObject,
                           pieces, weight, mileage,
                           op, temp);

                        op = pcs[7];
                        stringValue = pcs[8].Replace(")", "");
                        if(decimal.TryParse(stringValue, out temp)) {
                           result = SimpleCalc(result, op, temp);

                           pricingObject = pcs[10].Substring(1);  // hoping we have no pending trailing spaces 
                           op            = pcs[11];               // a space in between will throw an error
                           stringValue   = pcs[12].Replace(")", "");
                           if(decimal.TryParse(stringValue, out temp)) {
                              decimal a2 = CalcPiecesWeightField(pricingObject,
                                 pieces, weight, mileage,
                                 op, temp);

                              op = pcs[9];
                              result = SimpleCalc(result, op, a2);
                              // Total = Total                                 : 280.0
                              // Total = Total + 40*(Pieces/10-2)              : 0.0
                              // Total = Total + 40*(Pieces/10-2) + 20*(3-2)   : 40.0
                              // Total = Total + 40*(Pieces/10-2) + 20*(5-2)   : 220.0
                              // Total = Total + 40*(Pieces/10-2) + 20*(8-2)   : 360.0                              
                           }
                        }
                     }
                     break;
                  }
               // Both terms are nested. The second drops two leading characters, and pcs[13]
               // applies pcs[14] to it before pcs[9] joins the terms. For example, "Total = Total
               // + ((Pieces / 10) - 2) + ((Weight / 100) - 2)" with pieces 30 and weight 500 gives
               // 1 + 3 = 4.
               case 15: {
                     // Total = Total + 40*(Pieces/10-2) + 20*(Weight/100-2) + 130.0
                     // 1, 2, 3, 4, 5, 6, 7, 8,9,10,11,12,13,14,15    <- will be broken into these pieces
                     //     (index 4) 5:Pieces ✓
                     //     (index 5) 6:*      ✓
                     // +   (index 6) 4:40     ✓
                     //   7:+
                     //     8:weight ✓
                     //     9:*      ✓
                     //     (index 10)10:20    ✓
                     // (+) 11:+               ✓
                     //     12:300
                     // (+) (index 13) 13:+    ✓
                     // ...(index14) 14: Field + 30

                     pricingObject = pcs[4].Substring(2);
                     op = pcs[5];
                     stringValue = pcs[6].Replace(")", "");
                     if(decimal.TryParse(stringValue, out temp)) {
                        result = CalcPiecesWeightField(pricingObject,
                           pieces, weight, mileage,
                           op, temp);

                        op = pcs[7];
                        stringValue = pcs[8].Replace(")", "");
                        if(decimal.TryParse(stringValue, out temp)) {
                           result = SimpleCalc(result, op, temp);

                           pricingObject = pcs[10].Substring(2);  // hoping we have no pending trailing spaces 
                           op            = pcs[11];               // a space in between will throw an error
                           stringValue   = pcs[12].Replace(")", "");
                           if(decimal.TryParse(stringValue, out temp)) {
                              decimal a2 = CalcPiecesWeightField(pricingObject,
                                 pieces, weight, mileage,
                                 op, temp);

                              op = pcs[13];
                              stringValue = pcs[14].Replace(")", "");
                              if(decimal.TryParse(stringValue, out temp)) {
                                 a2 = SimpleCalc(a2, op, temp);

                                 op = pcs[9];
                                 result = SimpleCalc(result, op, a2);
                                 // Total = Total                                 : 280.0
                                 // Total = Total + 40*(Pieces/10-2)              : 0.0
                                 // Total = Total + 40*(Pieces/10-2) + 20*(3-2)   : 40.0
                                 // Total = Total + 40*(Pieces/10-2) + 20*(5-2)   : 220.0
                                 // Total = Total + 40*(Pieces/10-2) + 20*(8-2)   : 360.0
                              }
                           }
                        }
                     }
                     break;
                  }
            }
         }

         // The addon is added even when no layout matched or a parse failed, so such lines price
         // at the addon alone.
         result += addon;
         return result;
      }

      /// <summary>
      /// Combines a named pricing value with a constant on the right, so "Pieces", "/", 10 gives
      /// pieces / 10. Unknown names or operators give 0, and a zero constant under "/" throws
      /// DivideByZeroException, as decimal division does.
      /// </summary>
      private static decimal CalcPiecesWeightField(string pricingObject,
         decimal pieces, decimal weight, decimal field,
         string op, decimal value) {
         decimal result = 0;
         switch(op) {
            case "*": {
                  switch(pricingObject) {
                     case "Pieces": result = pieces*value; break;
                     case "Weight": result = weight*value; break;
                     case "Field":  result = field *value; break;
                  }
                  break;
               }
            case "+": {
                  switch(pricingObject) {
                     case "Pieces": result = pieces+value; break;
                     case "Weight": result = weight+value; break;
                     case "Field":  result = field +value; break;
                  }
                  break;
               }
            case "/": {
                  switch(pricingObject) {
                     case "Pieces": result = pieces/value; break;
                     case "Weight": result = weight/value; break;
                     case "Field":  result = field /value; break;
                  }
                  break;
               }
            case "-": {
                  switch(pricingObject) {
                     case "Pieces": result = pieces-value; break;
                     case "Weight": result = weight-value; break;
                     case "Field":  result = field-value; break;
                  }
                  break;
               }
         }
         return result;
      }

      /// <summary>
      /// Applies one arithmetic step to a running amount. Unlike CalcPiecesWeightField, an unknown
      /// operator leaves previous unchanged instead of giving 0, and a zero divisor throws
      /// DivideByZeroException.
      /// </summary>
      private static decimal SimpleCalc(decimal previous, string op, decimal value) {
         decimal result = previous;
         switch(op) {
            case "*": {
                  result *= value;
                  break;
               }
            case "+": {
                  result += value;
                  break;
               }
            case "/": {
                  result /= value;
                  break;
               }
            case "-": {
                  result -= value;
                  break;
               }
         }
         return result;
      }
      #endregion
   }
}
