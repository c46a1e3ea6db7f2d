using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Utils
{
	/// <summary>
	///     A collection of property manipulation helper method.
	/// </summary>
	public class Properties
	{
		/// <summary>
		///     Check if the passed object is a generic List&lt;&gt;.
		/// </summary>
		/// <param name="o">The Object to check.</param>
		/// <returns>True if the Object is a generic List&lt;&gt;; False in all other cases.</returns>
		public static bool IsList(object o)
		{
			// Only a value that is both an IList and a closed generic type is tested further, so
			// arrays and non-generic lists give false.
			if (o is IList)
			{
				Type t = o.GetType();

				if (t.IsGenericType)
				{
					// The open definition, such as List<> from List<int>, is what gets compared,
					// so any element type matches.
					Type d = t.GetGenericTypeDefinition();
					if (d != null)
						return d.IsAssignableFrom(typeof(List<>));
				}
			}

			return false;
		}

		/// <summary>
		///     Check if the passed object is a generic Dictionary&lt;&gt;.
		/// </summary>
		/// <param name="o">The Object to check.</param>
		/// <returns>True if the Object is a generic Dictionary&lt;&gt;; False in all other cases.</returns>
		public static bool IsDictionary(object o)
		{
			// Same rule as IsList: a non-generic IDictionary such as Hashtable gives false.
			if (o is IDictionary)
			{
				Type t = o.GetType();

				if (t.IsGenericType)
				{
					Type d = t.GetGenericTypeDefinition();
					if (d != null)
						return d.IsAssignableFrom(typeof(Dictionary<,>));
				}
			}

			return false;
		}

		/// <summary>
		///     Check if the passed object is a class.
		/// </summary>
		/// <param name="o">The Object to check.</param>
		/// <returns>True if the Object is a class; False in all other cases.</returns>
		public static bool IsClass(object o)
		{
			// A string is a class but is treated as a single value here, so it is excluded. A null
			// argument throws.
			return !(o is string) && o.GetType().IsClass;
		}

		/// <summary>
		///     Check if the passed object is a struct.
		/// </summary>
		/// <param name="o">The Object to check.</param>
		/// <returns>True if the Object is a struct; False in all other cases.</returns>
		public static bool IsStruct(object o)
		{
			Type t = o.GetType();
			// Primitives such as int are value types but are excluded, so only user structs,
			// decimal, DateTime and the like count.
			return !t.IsPrimitive && t.IsValueType;
		}

		/// <summary>
		/// Decides whether GetValues recurses into a value's properties instead of recording it as
		/// one value.
		/// </summary>
		public static bool IsClassOrStruct(object o)
		{
			if (o is string)
				return false;
			Type t = o.GetType();
			return t.IsClass || !t.IsPrimitive && t.IsValueType;
		}

		/// <summary>
		///     Check if the passed object is a DateTime or DateTimeOffset.
		/// </summary>
		/// <param name="o">The Object to check.</param>
		/// <returns>True if the Object is a DateTime or DateTimeOffset; False in all other cases.</returns>
		public static bool IsDateTime(object o)
		{
			return o is DateTimeOffset || o is DateTime;
		}

		/// <summary>
		///     Given two objects, checks if they are of the same type.
		/// </summary>
		/// <param name="a">First object to check type.</param>
		/// <param name="b">Second object to check type.</param>
		/// <returns>True if both objects are of the same type; Otherwise, false.</returns>
		public static bool AreTheSame(object a, object b)
		{
			// Both arguments must be non-null, or GetType throws.
			Type typeA = a.GetType();
			Type typeB = b.GetType();

			// check: are they the same type?
			if (typeA == typeB)
				return true;

			// check: are they sub-classes?
			if (typeA.IsSubclassOf(typeB) || typeB.IsSubclassOf(typeA))
				return true;

			// check: do the classes share a base class?
			if (typeA.BaseType == typeB.BaseType)
				return true;

			return false;
		}

		/// <summary>
		///     Get all object differences.<br />
		///     Both objects must be of the same Type.<br />
		///     <b>The object must NOT contain circular references.</b>
		/// </summary>
		/// <param name="before">Object before user changes.</param>
		/// <param name="after">Object after user changes.</param>
		/// <param name="parentClass">Optional parameter that indicates that the difference is for a child class/struct.</param>
		/// <returns>List of all changes done.</returns>
		/// <exception cref="ArgumentException">AreTheSame returned false therefore, objects are NOT of the same Type.</exception>
		public static List<PropertyDifferences> GetDifferences(object before, object after, string parentClass = "")
		{
			// check: both objects are of the same type.
			if (AreTheSame(before, after))
			{
				// The before and after value lists are walked in step. An item is compared only
				// while both sides carry the same ParentClass prefix.
				List<PropertyDifferences> changes = new List<PropertyDifferences>();

				// fetch properties~
				List<PropertyDifferences> values1 = GetValues(before, parentClass);
				List<PropertyDifferences> values2 = GetValues(after, parentClass);

				// iterate over both lists
				using (List<PropertyDifferences>.Enumerator enumerator = values1.GetEnumerator())
				{
					using (List<PropertyDifferences>.Enumerator enumerator2 = values2.GetEnumerator())
					{
						bool b2;
						PropertyDifferences after1;
						// The first enumerator reads the before list and the second reads the
						// after list; the names are swapped relative to what they hold.
						bool b1 = enumerator2.MoveNext();
						PropertyDifferences before1 = b1 ? enumerator2.Current : default;
						// fetch first values.
						b2 = enumerator.MoveNext();
						after1 = b2 ? enumerator.Current : default;
						while (true)
						{
							// check: both have items.
							if (!(b2 && b1))
								break;

							// check: both items could be equal.
							if (before1 != null
							    && after1 != null
							    && after1.ParentClass == before1.ParentClass)
							{
								// Check if Old value is different from New Value.
								if (!IsEqual(after1.Value1, before1.Value1))
								{
									// The reported item keeps Value1 from one list and gets Value2
									// from the other, so a change carries both sides.
									after1.Value2 = before1.Value1;
									changes.Add(after1);
								}

								// fetch next before item.
								b1 = enumerator2.MoveNext();
								before1 = b1 ? enumerator2.Current : default;
								// fetch next values.
								b2 = enumerator.MoveNext();
								after1 = b2 ? enumerator.Current : default;
								continue;
							}

							// No match
							do
							{
								// On a prefix mismatch, items are reported with Value1 blanked
								// until the prefixes line up again.
								if (before1 != null)
								{
									before1.Value1 = "";
									changes.Add(before1);

									// check: fetch next before item.
									b1 = enumerator2.MoveNext();

									// stop if there are no more items from the before list.
									if (!b1)
										break;
								}

								before1 = enumerator2.Current;
							} while (before1 != null && after1 != null && after1.ParentClass != before1.ParentClass);
						}

						// check: after items are all used up.
						if (b2)
						{
							// Leftover items on one side have no partner; the missing side is
							// reported as an empty string.
							do
							{
								after1.Value2 = "";
								changes.Add(after1);
								after1 = enumerator.MoveNext() ? enumerator.Current : null;
							} while (after1 != null);
						}
						else if (b1) // check: before items are all used up.
						{
							do
							{
								before1.Value1 = "";
								changes.Add(before1);
								before1 = enumerator2.MoveNext() ? enumerator2.Current : null;
							} while (before1 != null);
						}
					}
				}

				return changes;
			}

			// Reached only when AreTheSame is false.
			throw new ArgumentException("Properties.GetDifferences: Not of the same type (" + before.GetType().FullName +
			                            ", " + after.GetType().FullName + ")");
		}


		/// <summary>
		///     Get all name/values of the passed class.
		/// </summary>
		/// <param name="o1">Passed object.</param>
		/// <param name="parentClass">Optional parameter that indicates that the difference is for a child class/struct.</param>
		/// <returns>List of all properties found.</returns>
		public static List<PropertyDifferences> GetValues(object o1, string parentClass = "")
		{
			// Flattens an object into one entry per leaf property. Nested members get a prefix
			// such as "Address." or "Items[2].", so order follows GetProperties order.
			List<PropertyDifferences> result = new List<PropertyDifferences>();

			// for each property
			foreach (PropertyInfo info in o1.GetType().GetProperties())
			{
				// indexer properties have no single value to read.
				if (info.GetIndexParameters().Length > 0)
					continue;

				// retrieve value.
				object value = info.GetValue(o1);

				// switch the type.
				switch (value)
				{
					// check: if it's a byte[]
					case byte[] _:
						// byte[] and string are matched before IEnumerable so they are kept as
						// single values and not split into elements.
						result.Add(new PropertyDifferences
						{
							Info = info,
							ParentClass = parentClass,
							Value1 = value ?? NULL,
							Value2 = value ?? NULL
						});
						break;
					// check: if it's a string
					case string _:
						result.Add(new PropertyDifferences
						{
							Info = info,
							ParentClass = parentClass,
							Value1 = value ?? NULL,
							Value2 = value ?? NULL
						});
						break;
					// check: if it's a list
					case IEnumerable enumerable:
					{
						// retrieve list entries.
						bool empty = true;
						int index = 0;
						// Each element is flattened under a prefix such as "Lines[0].". The
						// element type's own properties are read, so a list of ints records the
						// ints' properties, not the numbers.
						foreach (object innerValue in enumerable)
						{
							empty = false;
							result.AddRange(
								GetValues(innerValue, string.Format("{0}{1}[{2}].", parentClass, info.Name, index++)));
						}

						// An empty collection still produces one entry with empty values, so going
						// from empty to non-empty shows up as a change.
						if (empty)
							result.Add(new PropertyDifferences
							{
								Info = info,
								ParentClass = parentClass,
								Value1 = "",
								Value2 = ""
							});
						break;
					}
					// check: if it's a known struct
					case Guid guid:
						result.Add(new PropertyDifferences
						{
							Info = info,
							ParentClass = parentClass,
							Value1 = guid,
							Value2 = guid
						});
						break;
					case DateTime time:
						result.Add(new PropertyDifferences
						{
							Info = info,
							ParentClass = parentClass,
							Value1 = time,
							Value2 = time
						});
						break;
					case DateTimeOffset offset:
						result.Add(new PropertyDifferences
						{
							Info = info,
							ParentClass = parentClass,
							Value1 = offset,
							Value2 = offset
						});
						break;
					case decimal number:
						result.Add(new PropertyDifferences
						{
							Info = info,
							ParentClass = parentClass,
							Value1 = number,
							Value2 = number
						});

						break;
					// default.
					default:
						// check: if it's null.
						if (value == null)
							result.Add(new PropertyDifferences
							{
								Info = info,
								ParentClass = parentClass,
								Value1 = NULL,
								Value2 = NULL
							});
						// check: if its a class.
						else if (!(value is Enum) && IsClassOrStruct(value))
							result.AddRange(GetValues(value, parentClass + info.Name + "."));
						// it must be a primitive.
						else
							result.Add(new PropertyDifferences
							{
								Info = info,
								ParentClass = parentClass,
								Value1 = value,
								Value2 = value
							});
						break;
				}
			}

			return result;
		}

		private static bool IsEqual(object o, object o1)
		{
			switch (o)
			{
				case byte[] b1 when o1 is byte[] b2:
					// Arrays are compared element by element; plain Equals would compare
					// references.
					return b1.SequenceEqual(b2);
				default:
					return Equals(o, o1);
			}
		}

		/// <summary>
		/// Null values are stored as the text "null", so null and the string "null" compare equal.
		/// </summary>
		private const string NULL = "null";
	}
}
