// Stand-in for Unity's engine (UnityEngine): Resources, backed by a registry filled through Resources.Register.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly List<KeyValuePair<string, Object>> s_assets = new List<KeyValuePair<string, Object>>();

        // Stand-in extra: makes an asset (e.g. a prefab from Engine.NewPrefab) loadable under a path
        // such as "barbg" or "Cards/Foo". A second asset of the same type under the same path replaces the first.
        public static void Register(string path, Object asset)
        {
            s_assets.RemoveAll(e => string.Equals(e.Key, path, StringComparison.OrdinalIgnoreCase)
                && e.Value.GetType() == asset.GetType());
            s_assets.Add(new KeyValuePair<string, Object>(path, asset));
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (KeyValuePair<string, Object> e in s_assets)
            {
                if (!string.Equals(e.Key, path, StringComparison.OrdinalIgnoreCase))
                    continue;
                Object found = Match(e.Value, systemTypeInstance);
                if (found != null)
                    return found;
            }
            return null;
        }

        // Every registered asset of the type under the folder path ("" = all of them).
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = (path ?? "").Trim('/');
            List<Object> found = new List<Object>();
            foreach (KeyValuePair<string, Object> e in s_assets)
            {
                if (folder.Length > 0 && !string.Equals(e.Key, folder, StringComparison.OrdinalIgnoreCase)
                    && !e.Key.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase))
                    continue;
                Object o = Match(e.Value, systemTypeInstance);
                if (o != null)
                    found.Add(o);
            }
            return Engine.TypedArray(found, systemTypeInstance);
        }

        static Object Match(Object asset, Type type)
        {
            if (asset == null)
                return null;
            if (type.IsInstanceOfType(asset))
                return asset;
            GameObject go = asset as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(type))
                return go.GetComponent(type);
            return null;
        }
    }
}
