using UnityEngine;

namespace ValnoDor
{
    /// <summary>
    /// Finds the component at a path under a root object on first use and keeps it; it is looked
    /// up again once the kept one has been destroyed.
    /// </summary>
    public class CachedObject<T> where T : Component
    {
        private readonly GameObject root;
        private readonly string path;
        private T cached;

        public CachedObject(GameObject root, string path)
        {
            this.root = root;
            this.path = path;
        }

        public T Object
        {
            get
            {
                if (cached == null)
                {
                    Transform found = root.transform.Find(path);
                    cached = found == null ? null : found.GetComponent<T>();
                }
                return cached;
            }
        }
    }
}
