using System;

namespace Logs.Internal
{
    /// <summary>
    /// Used to check class recurrences to guarantee that the singleton
    /// instances are being set up correctly. Holds no purpose to end users.
    /// </summary>
    public static class CRTPChecker
    {
        public static void Check<T>(object instance) where T : class
        {
            // Rejects, for example, class A : LogModuleConfig<B>, where this would be an A and not
            // a B.
            if (!(instance is T))
                throw new ApplicationException(
                    "Type " + instance.GetType() +
                    " must recur itself but recurred " + typeof(T));
        }
    } // static class
} // namespace
