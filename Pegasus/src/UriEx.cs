/*
 * A Uri subclass whose constructors all pass straight to Uri; it adds ReplaceHost, which rebuilds
 * a URI with a different host and returns it as a new UriEx.
 */
using System;
using System.Runtime.Serialization;

namespace Pegasus {
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(UriTypeConverter))]
    public class UriEx : Uri {
        public UriEx(string uriString)
            : base(uriString) { }

        public UriEx(string uriString, UriKind uriKind)
            : base(uriString, uriKind) { }

        public UriEx(Uri baseUri, string relativeUri)
            : base(baseUri, relativeUri) { }

        public UriEx(Uri baseUri, Uri relativeUri)
            : base(baseUri, relativeUri) { }

        /// <summary>
        /// Uri implements ISerializable, so this constructor is what lets a serialized UriEx be
        /// rebuilt.
        /// </summary>
        protected UriEx(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext) { }

        public UriEx ReplaceHost(string newHost) {
            return ReplaceHost(this, newHost);
        }

        public static UriEx ReplaceHost(Uri uri, string newHost) {
            UriBuilder builder = new UriBuilder(uri);
            builder.Host = newHost;
            // The input URI is left unchanged. The new host is put into the builder's URI, and its
            // absolute form is parsed into a fresh UriEx.
            return new UriEx(builder.Uri.AbsoluteUri);
        }
    }
}
