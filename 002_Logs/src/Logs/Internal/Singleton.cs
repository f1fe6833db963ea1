namespace Logs.Internal
{
    /// <summary>
    /// Provides the singleton functionality for log module configs.
    /// Simply derive from this base type while passing the derived
    /// type as the CRTP argument.
    /// </summary>
    /// <typeparam name="T">The singleton type to use.</typeparam>
    public class Singleton<T> where T : new()
    {
        /// <summary>
        /// Provides a static reference to the singleton instance, or creates it
        /// if it doesn't exist yet.
        /// </summary>
        public static T Instance
        {
            // Unguarded lazy creation; two threads reading at once could each make an instance.
            get
            {
                if (instance == null)
                    instance = new T();

                return instance;
            }
        }

        /// <summary>
        /// Overrides the current instance of this singleton type.
        /// </summary>
        /// <param name="newInstance">The instance to use instead.</param>
        public static void OverrideInstance(T newInstance)
        {
            // A null replacement makes the next Instance call create a fresh default.
            instance = newInstance;
        }

        /// <summary>
        /// Each closed generic type keeps its own field, so each module config has one instance.
        /// </summary>
        protected static T instance;
    } // class
} //namespace
