using System;
using UnityEngine;

namespace FullInspector.Internal {
    /// <summary>
    /// Implementation detail. Modify this class to affect which serializers are used with the
    /// Unity inspector.
    /// </summary>
    public class fiLoadedSerializers : fiILoadedSerializers {
        /// <summary>
        /// Shared metadata for the serializer we use by default
        /// </summary>
        public Type DefaultSerializerProvider {
            // FullSerializer is both the default and the only loaded serializer provider.
            get { return typeof(Serializers.FullSerializer.FullSerializerMetadata); }
        }

        /// <summary>
        /// All of the providers that are loaded and accessible in the inspector.
        /// </summary>
        public Type[] AllLoadedSerializerProviders {
            get {
                // A new array is returned on every read.
                return new Type[] {
                    typeof(Serializers.FullSerializer.FullSerializerMetadata)
                };
            }
        }
    }
}
