/*
 * Attaches one tag object to any object through a shared, thread-safe map keyed by the object's
 * hash code, holding the tag only weakly so it can still be collected.
 */
using System;
using System.Collections.Concurrent;

namespace VeltaLio
{
    public static class ObjectExtensions
    {
        private static readonly ConcurrentDictionary<int, WeakReference> tags;
        static ObjectExtensions()
        {
            tags = new ConcurrentDictionary<int, WeakReference>();
        }

        public static void AddTag(this object obj, object tag)
        {
            // Objects with equal hash codes, such as equal strings, share one slot, so tagging one
            // replaces the tag of the other.
            tags.AddOrUpdate(obj.GetHashCode(), (i) => new WeakReference(tag), (i, w) => new WeakReference(tag));
        }

        public static object GetTag(this object obj)
        {
            WeakReference w;
            if (tags.TryGetValue(obj.GetHashCode(), out w))
            {
                // A collected tag reads as null, the same as no tag at all.
                if (!w.IsAlive)
                {
                    return null;
                }
                return w.Target;
            }
            return null;
        }

        public static T GetTag<T>(this object obj)
        {
            return GetTag(obj).SafeCastTo<T>();
        }
    }
}
