// Stand-in for Unity's engine (UnityEngine): AssetBundle and its load request (no bundle format is read headless).
using System;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        readonly Object main;
        readonly Object[] assets;

        internal AssetBundle(Object mainAsset, Object[] assets)
        {
            main = mainAsset;
            this.assets = assets ?? new Object[0];
        }

        public Object mainAsset
        {
            get { return main; }
        }

        // Loads the asset named name of the given type; the request is done at once.
        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            Object found = null;
            foreach (Object a in assets)
            {
                if (a != null && a.name == name && type.IsInstanceOfType(a))
                {
                    found = a;
                    break;
                }
            }
            return new AssetBundleRequest(found);
        }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        readonly Object loaded;

        internal AssetBundleRequest(Object asset)
        {
            loaded = asset;
        }

        public override bool isDone
        {
            get { return true; }
        }

        public Object asset
        {
            get { return loaded; }
        }
    }
}
