/*
 * Stores the members of a dynamic object in a private string-keyed dictionary, so assigning
 * d.Price on a dynamic instance stores key "Price" and reading it looks that key up. Every read
 * and write locks on the instance. The generic subclass adds a lookup that succeeds only when the
 * stored value is a T.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace Utils
{
  public class DynamicDictionary : DynamicObject
  {
    private readonly Dictionary<string, object> Dictionary;

    public int Count { get { lock (this) return Dictionary.Count; } }

    public DynamicDictionary()
    {
      Dictionary = new Dictionary<string, object>();
    }

    public DynamicDictionary(DynamicDictionary dict)
    {
      // The source is locked while its entries are copied; values are shared, not cloned.
      lock (dict)
        Dictionary = new Dictionary<string, object>(dict.Dictionary);
    }

    public override bool TryGetMember(GetMemberBinder binder, out object result)
    {
      lock (this)
        return Dictionary.TryGetValue(binder.Name, out result);
    }

    public override bool TrySetMember(SetMemberBinder binder, object value)
    {
      lock (this)
        Dictionary[binder.Name] = value;
      // Always reports success, so any member name may be assigned.
      return true;
    }

    public virtual bool TryGetValue(string name, out object value)
    {
      lock (this)
        return Dictionary.TryGetValue(name, out value);
    }

    /// <summary>
    /// Gets or sets the value of a dynamic dictionary entry.
    /// </summary>
    /// <param name="name">The name of the entry in the dynamic dictionary.</param>
    /// <returns>The value of the dictionary entry.</returns>
    public object this[string name]
    {
      get
      {
        lock (this)
        {
          // Unlike TryGetValue, a missing key throws ArgumentException naming the key.
          if (!Dictionary.TryGetValue(name, out object value))
            throw new ArgumentException("DynamicDictionary - Not Found: " + name);
          return value;
        }
      }
      set { lock (this) Dictionary[name] = value; }
    }
  }

  public class DynamicDictionary<T> : DynamicDictionary
  {
    public virtual bool TryGetValue(string name, out T value)
    {
      T v = default(T);
      // Monitor locks are re-entrant, so the base call can take the same lock again. A stored null
      // fails the "is T" test and returns false.
      lock (this)
        if (base.TryGetValue(name, out object val) && val is T)
        {
          v = (T)val;
          value = v;
          return true;
        }
        else
        {
          value = default(T);
          return false;
        }
    }
  }
}
