// Stand-in for the scripts' runtime (UnityScript.Lang): the dynamic Array that the converted scripts
// use.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityScript.Lang
{
    public class Array : IEnumerable
    {
        readonly List<object> items = new List<object>();
        public Array() { }
        public Array(params object[] items) { this.items.AddRange(items); }
        public int length => items.Count;
        public object this[int index] { get => items[index]; set => items[index] = value; }
        public void Add(object value) => items.Add(value);
        /// <summary>Removes every item equal to value, so boxed numbers match.</summary>
        public void Remove(object value) => items.RemoveAll(i => Equals(i, value));
        public void Clear() => items.Clear();
        public System.Array ToBuiltin(Type type)
        {
            System.Array result = System.Array.CreateInstance(type, items.Count);
            for (int i = 0; i < items.Count; i++) result.SetValue(items[i], i);
            return result;
        }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}

namespace UnityScript
{
    /// <summary>The runtime's root namespace, which the converted scripts import.</summary>
    public static class Runtime { }
}
