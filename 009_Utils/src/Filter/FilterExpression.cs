/*
 * Filters and sorts objects of type T by checking a list of (Or, Property, Condition, Value) terms
 * against each object's public properties, which it reads through reflection. Assigning Expression
 * parses the terms into an OR group and an AND group. Evaluate then runs Check on each term, which
 * reads the property, compares it with the term's value and folds the outcome into the Result
 * field. Property tables per type and enum name maps sit in static caches under locks, while
 * Result, DoingOrs and the current object are per-instance state that each Evaluate call
 * overwrites. Sorting builds a key list per object from SortOrder and orders it with Comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#nullable enable

namespace Filter {
   public class FilterExpression<T> {

      private static readonly char[] DefaultInDelimiters = {','};
      /// <summary>
      /// Separators used by the IN condition to split the property's text; the array starts out
      /// shared with the static default.
      /// </summary>
      public char[]                  InDelimiters        = DefaultInDelimiters;

      /// <summary>
      /// Accepts classes and non-primitive value types and rejects primitives (and any other type
      /// that is neither a class nor a value type) with ArgumentException. The name-to-PropertyInfo
      /// table is built once per full type name and reused by later instances.
      /// </summary>
      public FilterExpression() {
                  
         Type t = typeof(T);

         // ReSharper disable once MergeSequentialChecks
         if (t.IsClass || (t.IsValueType && !t.IsPrimitive && t != null)) {

            string key = t.FullName!;

            // The lock covers both the lookup and the insert, so two instances created at once
            // cannot both add the same key.
            lock (PropertyCache) {

               if (!PropertyCache.TryGetValue(key, out Dictionary<string, PropertyInfo>? properties))
                  PropertyCache.Add(key, properties = t.GetProperties().Select(P => P).ToDictionary(info => info.Name, info => info));

               Properties = properties;
            }
         }
         else {
            throw new ArgumentException("FilterExpression cannot be of type: " + t.Name);
         }
      }

      /// <summary>
      /// Runs the parameterless constructor first so Properties is ready before the object is
      /// stored.
      /// </summary>
      public FilterExpression(T objectOfType) : this() {
         SetObject(objectOfType);
      }

      public bool Evaluate(IEnumerable<(bool Or, string Property, string Condition, string Value)>? expression) {
         Expression = expression;
         return Evaluate();
      }

      /// <summary>
      /// Setting SortOrder here also sets the Sorting flag that the overload below checks after
      /// filtering.
      /// </summary>
      public IList<T> Evaluate(IEnumerable<T?>? objects, IEnumerable<(bool Or, string Property, string Condition, string Value)>? expression, IEnumerable<(string Property, bool Descending)>? sorting) {
         SortOrder = sorting;
         return Evaluate(objects, expression);
      }

      public IList<T> Evaluate(IEnumerable<T?>? objects, IEnumerable<(bool Or, string Property, string Condition, string Value)>? expression) {
         Expression = expression;
         IList<T> ret = Evaluate(objects);
         // Sorting happens only when a non-empty SortOrder was set; it keeps its value across
         // later calls on the same instance.
         if (Sorting) ret = Sort(ret);
         return ret;
      }

      /// <summary>
      /// Each element is assigned to Object in turn, so after the call Object holds the last
      /// element tested, and a null element throws ArgumentNullException from SetObject.
      /// </summary>
      public IList<T> Evaluate(IEnumerable<T?>? objects) {
         return objects!.Where(O => Evaluate(O!)).ToList();
      }

      public bool Evaluate(T? obj) {
         Object = obj;
         return Evaluate();
      }

      /// <summary>
      /// Computes (any OR term) AND (every AND term). For example, the terms A, B, then C with Or
      /// set become Ors {A, C} and Ands {B}, giving (A || C) &amp;&amp; B. An empty expression
      /// yields true.
      /// </summary>
      public bool Evaluate() {
         Result = true;
         if (_Expression.Any()) {
            // Ors is never empty when the expression has terms, because the Expression setter
            // always places the first term there.
            if (Ors.Count > 0) {
               DoingOrs = true;
               Result = false;
               // Check returns the running Result, so the loop stops on the first OR term that
               // turns it true.
               foreach ((string, CONDITION, string) value in Ors) {
                  if (Check(value)) break;
               }
            }

            // Switching to AND folding means that once Result is false after the OR group, the
            // first AND term keeps it false and ends the loop.
            DoingOrs = false;
            foreach ((string, CONDITION, string) value in Ands) {
               if (!Check(value)) break;
            }
         }

         return Result;
      }

      /// <summary>
      /// Evaluates one parsed term against ObjectOfType, folds the outcome into Result and returns
      /// the updated Result. Except for the missing-value check below and UnsupportedException,
      /// every failure inside becomes an ArgumentException that names the property.
      /// </summary>
      private bool Check((string, CONDITION, string) value) {
         (string property, CONDITION condition, string val) = value;
         
         // This check sits outside the try block, so its message reaches the caller unchanged.
         if (val.Length == 0) throw new ArgumentException("Missing value for property: " + property);
         
         try {

            object? x          = PropertyValue(property);

            // A value starting with '.' names another property of the same object; for example
            // ".MaxAge" compares against the text of MaxAge.
            string  ValueToUse;
            // ReSharper disable once ConvertIfStatementToNullCoalescingExpression
            if (val[0] == '.') {
               string prop = val.Substring(1);
               object? o    = PropertyValue(prop);
               ValueToUse = o.ToString()!;
            }
            else {
               ValueToUse = val;
            }
            
            if (ValueToUse == null) throw new ArgumentNullException("Null Value.");
            
            // The text conditions compare the property's text form ignoring case; every other
            // condition goes through a typed comparison and FoldComparison.
            switch (condition) {

               case CONDITION.STARTS_WITH:
               case CONDITION.ENDS_WITH:
               case CONDITION.CONTAINS:
               case CONDITION.IN:
                  string xString = x as string ?? x.ToString()!;
                  if(xString == null) throw new Exception();
                  // IN splits the property's text, not the term value: a property holding
                  // "red,green" with IN "GREEN" splits into "red" and "green" and matches the
                  // second.
                  bool Matches = condition switch {
                     CONDITION.STARTS_WITH => xString.StartsWith(ValueToUse!, StringComparison.OrdinalIgnoreCase),
                     CONDITION.ENDS_WITH   => xString.EndsWith(ValueToUse!, StringComparison.OrdinalIgnoreCase),
                     CONDITION.CONTAINS    => xString.ToUpper()!.Contains(ValueToUse!.ToUpper()),
                     CONDITION.IN          => xString.Split(InDelimiters, StringSplitOptions.RemoveEmptyEntries).Any(s => string.Compare(s, ValueToUse, StringComparison.OrdinalIgnoreCase) == 0),
                     _                     => throw new ArgumentOutOfRangeException("Expression")
                  };

                  FoldResult(Matches);
                  break;
               default: {
                  // The term value is parsed as the property's runtime type, so a value that does
                  // not parse, such as "abc" for an int, fails and is reported as a conversion
                  // error for that property.
                  switch (x) {

                     // Equal booleans give 0 and unequal ones -1, so for example true compared
                     // with "false" satisfies != and <, but not == or >.
                     case bool X: {
                        decimal comparison = X == bool.Parse(ValueToUse) ? 0 : -1;
                        FoldComparison(comparison, condition);
                        break;
                     }

                     case string X: {
                        // Only the sign of CompareOrdinal matters here, and it is case-sensitive,
                        // unlike the text conditions above.
                        decimal comparison = string.CompareOrdinal(X!, ValueToUse);
                        FoldComparison(comparison, condition);
                        break;
                     }
                     case byte X: {
                        // Each case subtracts the parsed value and passes the sign of the
                        // difference to FoldComparison. For example, Age 30 with "<=" and "40"
                        // gives -10, so the term holds.
                        decimal comparison = X - short.Parse(ValueToUse);
                        FoldComparison(comparison, condition);
                        break;
                     }
                     case sbyte X: {
                        decimal comparison = X - sbyte.Parse(ValueToUse);
                        FoldComparison(comparison, condition);
                        break;
                     }
                     case short X: {
                        decimal comparison = X - short.Parse(ValueToUse);
                        FoldComparison(comparison, condition);
                        break;
                     }
                     case ushort X: {
                        decimal comparison = X - int.Parse(ValueToUse);
                        FoldComparison(comparison, condition);
                        break;
                     }
                     case int X: {
                        decimal comparison = X - int.Parse(ValueToUse);
                        FoldComparison(comparison, condition);
                        break;
                     }
                     case uint X: {
                        decimal comparison = X - long.Parse(ValueToUse);
                        FoldComparison(comparison, condition);
                        break;
                     }
                     case long X: {
                        decimal comparison = X - long.Parse(ValueToUse);
                        FoldComparison(comparison, condition);
                        break;
                     }
                     // ulong is compared directly to -1, 0 or 1 rather than by subtracting it from
                     // a signed parsed value.
                     case ulong X: {
                        ulong cmp = ulong.Parse(ValueToUse);
                        FoldComparison(X < cmp ? -1 : X > cmp ? 1 : 0, condition);
                        break;
                     }
                     // The float and double differences are converted to decimal, and a difference
                     // outside decimal's range throws and is reported as a conversion error.
                     case float X: {
                        decimal comparison = (decimal)(X - float.Parse(ValueToUse));
                        FoldComparison(comparison, condition);
                        break;
                     }
                     case double X: {
                        decimal comparison = (decimal)(X - double.Parse(ValueToUse));
                        FoldComparison(comparison, condition);
                        break;
                     }
                     case decimal X: {
                        decimal comparison = X - decimal.Parse(ValueToUse);
                        FoldComparison(comparison, condition);
                        break;
                     }
                     // Date values compare by tick difference; DateTimeOffset uses UtcTicks, so
                     // two offsets naming the same instant are equal.
                     case DateTime X: {
                        decimal comparison = X.Ticks - DateTime.Parse(ValueToUse).Ticks;
                        FoldComparison(comparison, condition);
                        break;
                     }
                     case DateTimeOffset X: {
                        decimal comparison = X.UtcTicks - DateTimeOffset.Parse(ValueToUse).UtcTicks;
                        FoldComparison(comparison, condition);
                        break;
                     }
                     default: {
                        (bool Enum, int Value, Dictionary<string, int>? NameMap) isEnum = IsEnum(x);
                        // Enum terms must give a member name with exact case; the two underlying
                        // values are subtracted, so order follows the numeric values, not
                        // declaration order.
                        if (isEnum.Enum) {

                           bool found = false;
                           foreach (KeyValuePair<string, int> kp in isEnum.NameMap!) {

                              if (kp.Key == ValueToUse) {
                                 decimal comparison = isEnum.Value - kp.Value;
                                 FoldComparison(comparison, condition);
                                 found = true;
                                 break;
                              }
                           }

                           // Like other failures in the try block, this is rethrown as "Cannot
                           // convert property", so this message itself does not reach the caller.
                           if (!found) throw new ArgumentException("Unknown Enum Value: " + ValueToUse);
                           break;
                        }

                        throw new UnsupportedException("Unsupported type: " + x.GetType().Name);
                     }
                  }

                  break;
               }
            }
         }
         catch (Exception e) when (e is not UnsupportedException) {
            // UnsupportedException is excluded by the filter and reaches the caller with its own
            // message; all other exceptions lose their original message here.
            throw new ArgumentException("Cannot convert property: " + property);
         }

         return Result;
      }

      /// <summary>
      /// Member name to integer value per enum full name, filled by IsEnum.
      /// </summary>
      private static readonly Dictionary<string, Dictionary<string, int>>                EnumCache     = new Dictionary<string, Dictionary<string, int>>();
      /// <summary>
      /// Property tables per type full name, shared by all instances of every closed
      /// FilterExpression type.
      /// </summary>
      private static readonly Dictionary<string, Dictionary<string, PropertyInfo>>       PropertyCache = new Dictionary<string, Dictionary<string, PropertyInfo>>();
      private readonly        Dictionary<string, PropertyInfo>                           Properties;
      private                 IEnumerable<(string Property, bool Descending)>            _SortOrder = Enumerable.Empty<(string Property, bool Descending)>();
      private                 IEnumerable<(bool Or, string Property, string Condition, string Value)>     _Expression = Enumerable.Empty<(bool Or, string Property, string Condition, string Value)>();
      /// <summary>
      /// Terms joined by AND; together with Ors, rebuilt every time Expression is assigned.
      /// </summary>
      private readonly        List<(string Property, CONDITION Condition, string Value)> Ands       = new List<(string Property, CONDITION Condition, string Value)>();
      private readonly        List<(string Property, CONDITION Condition, string Value)> Ors        = new List<(string Property, CONDITION Condition, string Value)>();
      /// <summary>
      /// Returns whether obj is an enum, its value and its name map. The (int) unboxing casts here
      /// expect an int-backed enum; any other underlying type throws InvalidCastException.
      /// </summary>
      private static (bool, int, Dictionary<string, int>?) IsEnum(object obj) {
         Type t = obj.GetType();
         if (t.IsEnum) {
            string key = t.FullName!;
            lock (EnumCache) {
               if (!EnumCache.TryGetValue(key, out Dictionary<string, int>? nameMap)) {
                  string[] enumNames = Enum.GetNames(t);
                  nameMap = new Dictionary<string, int>();
                  foreach (string value in enumNames) {
                     int enumValue = (int)Enum.Parse(t, value);
                     nameMap.Add(value, enumValue);
                  }

                  EnumCache.Add(key, nameMap);
               }

               return (true, (int)obj, nameMap);
            }
         }

         return (false, 0, null);
      }

      #region Sorting

      /// <summary>
      /// Each entry names a property and whether that key sorts descending; keys are applied in the
      /// given order.
      /// </summary>
      public IEnumerable<(string Property, bool Descending)> SortOrder {
         get => _SortOrder;
         set {
            _SortOrder = value;
            // Any() runs once at assignment, so a lazy sequence that later gains items does not
            // change the flag.
            Sorting    = value.Any();
         }
      }

      /// <summary>
      /// Marks a property type that neither Check nor Comparison can handle; it is the only
      /// exception Check lets through unchanged.
      /// </summary>
      class UnsupportedException : ArgumentException {
         public UnsupportedException(string message) : base(message) { }
      }

      private bool Sorting;

      #endregion

      /// <summary>
      /// Reads every sort key of each object once up front, through PropertyInfo, so PropertyMap
      /// renames also apply to sort keys.
      /// </summary>
      private List<(T Obj, List<(object PropertyValue, bool Descending)> Properties)> ToSortList(IEnumerable<T?> objects)
         => objects.Select(Obj => (Obj!, SortOrder.Select(Order => (PropertyInfo(Order.Property).GetValue(Obj)!, Order.Descending)).ToList())).ToList();

      public IList<T> Sort(IEnumerable<T?> objects) {
         List<(T Obj, List<(object PropertyValue, bool Descending)> Properties)> sorted = ToSortList(objects);
         // List.Sort is not stable, so objects whose keys are all equal may come out in any order.
         sorted.Sort(Comparison);
         
         return sorted.Select(S => S.Obj).ToList();
      }

      #region Comparison

      /// <summary>
      /// Compares two objects key by key; the first key that differs decides. For example, with
      /// keys (Age, Name descending), equal Ages fall through to Name, where a result of -1 is
      /// flipped to 1. Both values of a key come from the same property, so the cast to the first
      /// value's type matches the second.
      /// </summary>
      private static int Comparison((T Obj, List<(object PropertyValue, bool Descending)> Properties) x,
                                    (T Obj, List<(object PropertyValue, bool Descending)> Properties) y) {
         int Compare = 0;
         int n       = 0;
         foreach ((object, bool) o in x.Properties) {
            (object, bool) o2 = y.Properties[n++];

            // sbyte, short, int and enum keys are compared by subtraction; the remaining types are
            // mapped to -1, 0 or 1.
            switch (o.Item1) {
               case bool X when X == (bool)o2.Item1:
                  Compare = 0;
                  break;
               // Unequal bools order false before true.
               case bool X:
                  Compare = X ? 1 : -1;
                  break;
               case string X:

                  Compare = string.CompareOrdinal(X, (string)o2.Item1);
                  break;
               case byte X: {
                  byte cmp = (byte)o2.Item1;

                  if (X < cmp) Compare = -1;
                  else if (X > cmp) Compare = 1;
                  else Compare = 0;

                  break;
               }
               case sbyte X:
                  Compare = X - (sbyte)o2.Item1;
                  break;
               case short X:
                  Compare = X - (short)o2.Item1;
                  break;
               case ushort X: {
                  ushort cmp = (ushort)o2.Item1;

                  if (X < cmp) Compare = -1;
                  else if (X > cmp) Compare = 1;
                  else Compare = 0;

                  break;
               }
               case int X:
                  Compare = X - (int)o2.Item1;
                  break;
               case uint X: {
                  uint cmp = (uint)o2.Item1;

                  if (X < cmp) Compare = -1;
                  else if (X > cmp) Compare = 1;
                  else Compare = 0;

                  break;
               }
               case long X: {
                  long cmp = (long)o2.Item1;

                  if (X < cmp) Compare = -1;
                  else if (X > cmp) Compare = 1;
                  else Compare = 0;

                  break;
               }
               case ulong X: {
                  ulong cmp = (ulong)o2.Item1;

                  if (X < cmp) Compare = -1;
                  else if (X > cmp) Compare = 1;
                  else Compare = 0;

                  break;
               }
               case float X: {
                  float cmp = (float)o2.Item1;

                  if (X < cmp) Compare = -1;
                  else if (X > cmp) Compare = 1;
                  else Compare = 0;

                  break;
               }
               case double X: {
                  double cmp = (double)o2.Item1;

                  if (X < cmp) Compare = -1;
                  else if (X > cmp) Compare = 1;
                  else Compare = 0;

                  break;
               }
               case decimal X: {
                  decimal cmp = (decimal)o2.Item1;

                  if (X < cmp) Compare = -1;
                  else if (X > cmp) Compare = 1;
                  else Compare = 0;


                  break;
               }
               case DateTime X: {
                  long cmp = ((DateTime)o2.Item1).Ticks;

                  if (X.Ticks < cmp) Compare = -1;
                  else if (X.Ticks > cmp) Compare = 1;
                  else Compare = 0;


                  break;
               }
               case DateTimeOffset X: {
                  long cmp = ((DateTimeOffset)o2.Item1).UtcTicks;

                  if (X.UtcTicks < cmp) Compare = -1;
                  else if (X.UtcTicks > cmp) Compare = 1;
                  else Compare = 0;

                  break;
               }
               default:
                  (bool Enum, int Value, Dictionary<string, int>? NameMap) isEnum = IsEnum(o.Item1);
                  if (isEnum.Enum) {
                     (bool Enum, int Value, Dictionary<string, int>? _) testEnum = IsEnum(o2.Item1);
                     if (testEnum.Enum) {
                        Compare = isEnum.Value - testEnum.Value;
                        break;
                     }
                  }

                  throw new UnsupportedException("Unsupported type: " + o.Item1.GetType().Name);

            }

            // Descending flips the sign to 1 or -1 regardless of the magnitude of the difference.
            if (Compare != 0) {
               if(o.Item2) {
                  if (Compare < 0) Compare = 1;
                  else Compare = -1;
               }
               break;
            }

         }

         return Compare;
      }

      #endregion

      /// <summary>
      /// PropertyMap renames are applied before the lookup; a name that is not a public property of
      /// T throws ArgumentException.
      /// </summary>
      private PropertyInfo PropertyInfo(string property) {
         if (PMap.TryGetValue(property, out string? P)) property = P;
         if (!Properties.TryGetValue(property, out PropertyInfo? _PropertyInfo)) throw new ArgumentException("Not be a property: " + property);
         return _PropertyInfo!;
      }

      /// <summary>
      /// A null property value is refused; inside Check this surfaces as a conversion error for
      /// that property.
      /// </summary>
      private object PropertyValue(string property) {
         object? PropertyValue = PropertyInfo(property).GetValue(ObjectOfType);
         if (PropertyValue == null) throw new ArgumentNullException("Null Property: " + property);
         return PropertyValue;
      }

      #region Property Map

      /// <summary>
      /// Pairs that redirect a property name used in terms or sort keys to another property name,
      /// such as ("Name", "FullName").
      /// </summary>
      private (string Property, string Replace)[] _PropertyMap = Array.Empty<(string Property, string Replace)>();
      private Dictionary<string, string>          PMap         = new Dictionary<string, string>();

      public (string Property, string Replace)[] PropertyMap {
         get => _PropertyMap;
         set {
            _PropertyMap = value;
            // Duplicate source names make ToDictionary throw, and PMap is left unchanged.
            PMap         = value.Select(V => V).ToDictionary(entry => entry.Item1, entry => entry.Item2);
         }
      }

      #endregion

      /// <summary>
      /// Symbols are matched after trimming; word forms and their one-letter short forms are
      /// matched case-insensitively on the untrimmed text. Unknown text throws while Expression is
      /// being assigned.
      /// </summary>
      private static CONDITION ToCondition(string condition) {
         switch (condition.Trim()) {
            case "<":
               return CONDITION.LESS_THAN;
            case ">":
               return CONDITION.GREATER_THAN;
            case "==":
               return CONDITION.EQUAL_TO;
            case "!=":
               return CONDITION.NOT_EQUAL_TO;
            case ">=":
               return CONDITION.GREATER_THAN_EQUAL_TO;
            case "<=":
               return CONDITION.LESS_THAN_EQUAL_TO;
            default:
               return condition.ToUpper() switch {
                  "S"           => CONDITION.STARTS_WITH,
                  "STARTS WITH" => CONDITION.STARTS_WITH,
                  "E"           => CONDITION.ENDS_WITH,
                  "ENDS WITH"   => CONDITION.ENDS_WITH,
                  "C"           => CONDITION.CONTAINS,
                  "CONTAINS"    => CONDITION.CONTAINS,
                  "I"           => CONDITION.IN,
                  "IN"          => CONDITION.IN,
                  _             => throw new ArgumentOutOfRangeException(condition)
               };
         }
      }

      /// <summary>
      /// Setting null throws ArgumentNullException.
      /// </summary>
      public T? Object {
         get => ObjectOfType;
         set => SetObject(value);
      }

      private T ObjectOfType = default(T)!;

      private void SetObject(T? obj) {
         // The field is assigned before the null check, so a rejected null still replaces the
         // stored object.
         ObjectOfType = obj!;
         if (obj == null) throw new ArgumentNullException("objectOfType");
      }

      /// <summary>
      /// Assigning parses and trims every term at once, so an unknown condition fails here, not
      /// during Evaluate; the raw sequence is kept only for the emptiness check in Evaluate.
      /// </summary>
      public IEnumerable<(bool Or, string Property, string Condition, string Value)>? Expression {
         get => _Expression;
         set { 
            _Expression = value!;
            Ands.Clear();
            Ors.Clear();
            // The Or flag of the first term is ignored; it always opens the OR group, so a lone
            // term still decides the result.
            if (value.Any()) {
               bool first = true;

               (string, CONDITION, string) props = default;

               foreach ((bool Or, string Property, string Condition, string Value) term in value) {
                  // trim
                  props.Item1 = term.Property.Trim();
                  props.Item2 = ToCondition(term.Condition);
                  props.Item3 = term.Value.Trim();

                  if (first || term.Or) {
                     first = false;
                     Ors.Add(props);
                  }
                  else {
                     Ands.Add(props);
                  }
               }
            }
         }
      }
      #region Check
      /// <summary>
      /// Running result of the current Evaluate call, also returned by Check.
      /// </summary>
      private bool Result;
      /// <summary>
      /// Selects OR folding (|=) for the OR group and AND folding (&amp;=) for the AND group.
      /// </summary>
      private bool DoingOrs;

      private void FoldResult(bool val) {
         if (DoingOrs) Result |= val;
         else Result &= val;
      }

      /// <summary>
      /// Turns a signed difference into the term's truth value; for example 30 &gt; 25 gives 5,
      /// which satisfies &gt; and &gt;= but not &lt;.
      /// </summary>
      private void FoldComparison(decimal cmp, CONDITION condition) {
         bool rel;
         switch (condition) {
            case CONDITION.LESS_THAN_EQUAL_TO:
               rel = cmp <= decimal.Zero;
               break;
            case CONDITION.GREATER_THAN_EQUAL_TO:
               rel = cmp >= decimal.Zero;
               break;
            case CONDITION.EQUAL_TO:
               rel = cmp == decimal.Zero;
               break;
            case CONDITION.NOT_EQUAL_TO:
               rel = cmp != decimal.Zero;
               break;
            case CONDITION.LESS_THAN:
               rel = cmp < decimal.Zero;
               break;
            case CONDITION.GREATER_THAN:
               rel = cmp > decimal.Zero;
               break;
            // Text conditions never reach this point, because Check folds them through FoldResult
            // directly.
            default:
               rel = false;
               break;
         }

         FoldResult(rel);
      }

      #endregion
      
      /// <summary>
      /// Parsed form of the condition strings, produced only by ToCondition.
      /// </summary>
      private enum CONDITION {
         LESS_THAN,
         EQUAL_TO,
         NOT_EQUAL_TO,
         GREATER_THAN,
         LESS_THAN_EQUAL_TO,
         GREATER_THAN_EQUAL_TO,
         IN,
         CONTAINS,
         STARTS_WITH,
         ENDS_WITH
      }

   }
}
