namespace ValnoDor
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Provides a cached version of a player pref, you can set the value but cannot get it.
    /// </summary>
    /// <typeparam name="T">Data type</typeparam>
    public class CachedPlayerPref<T>
    {
        /// <summary>
        /// A delegate that knows how to set the player pref.
        /// </summary>
        /// <param name="name">Name of the pref.</param>
        /// <param name="value">Value of the pref.</param>
        private delegate void SetPrefDelegate(string name, T value);

        /// <summary>
        /// Name of the pref.
        /// </summary>
        private string name;

        /// <summary>
        /// Delegate to set the player pref.
        /// </summary>
        private SetPrefDelegate internalSet;

        /// <summary>
        /// Construct the cache for a player pref.
        /// </summary>
        /// <param name="name">Name of the pref.</param>
        /// <param name="setter">Delegate that sets the player pref.</param>
        private CachedPlayerPref(string name, SetPrefDelegate setter)
        {
            // The constructor is private, so instances come only from the factory methods below,
            // and each of those always passes a setter.
            this.name = name;
            this.internalSet = setter;
        }

        /// <summary>
        /// Set the player pref according to this cached pref.
        /// </summary>
        /// <param name="value">Value to set.</param>
        public void Set(T value)
        {
            // Every call writes straight through to PlayerPrefs. Only the name and the setter are
            // kept, so there is no value to read back.
            this.internalSet.Invoke(this.name, value);
        }

        /// <summary>
        /// Get a cache to set an int player pref.
        /// </summary>
        /// <param name="name">Name of the pref</param>
        /// <returns>Cache object that can be used to set the pref as an int.</returns>
        public static CachedPlayerPref<int> GetCachedPlayerPrefInt(string name)
        {
            // These factories are static members of the generic class, so a call names some type
            // argument, but the result's type is fixed by the method and not by that argument.
            return new CachedPlayerPref<int>(name, PlayerPrefs.SetInt);
        }

        /// <summary>
        /// Get a cache to set a double player pref.
        /// </summary>
        /// <param name="name">Name of the pref</param>
        /// <returns>Cache object that can be used to set the pref as a double.</returns>
        public static CachedPlayerPref<double> GetCachedPlayerPrefDouble(string name)
        {
            return new CachedPlayerPref<double>(name, PlayerPrefs.SetDouble);
        }

        /// <summary>
        /// Get a cache to set a float player pref.
        /// </summary>
        /// <param name="name">Name of the pref</param>
        /// <returns>Cache object that can be used to set the pref as a float.</returns>
        public static CachedPlayerPref<float> GetCachedPlayerPrefFloat(string name)
        {
            return new CachedPlayerPref<float>(name, PlayerPrefs.SetFloat);
        }

        /// <summary>
        /// Get a cache to set a string player pref.
        /// </summary>
        /// <param name="name">Name of the pref</param>
        /// <returns>Cache object that can be used to set the pref as a string.</returns>
        public static CachedPlayerPref<string> GetCachedPlayerPrefString(string name)
        {
            return new CachedPlayerPref<string>(name, PlayerPrefs.SetString);
        }
    }
}
