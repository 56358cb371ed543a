/*
 * Holds URL query parameters as a case-insensitive name/value collection filled from the current
 * HTTP request, another collection or raw query text, and writes them back as query text in
 * ToString.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Web;

namespace Pegasus.Web
{
    /// <summary>
    /// Returns a strongly typed collection of name/value pairs.
    /// <b>Note:</b> The key property is case-insensitive.
    /// </summary>
    public class QueryStringCollection : NameValueCollection
    {
        /// <summary>
        /// Initializes a new instance of the QueryStringCollection class.
        /// </summary>
        public QueryStringCollection(bool useCurrentRequest)
        {
            // Reads the current request through HttpContext.Current, so this overload and the
            // parameterless one need a current request.
            if (useCurrentRequest)
            {
                this.Add(HttpContext.Current.Request.QueryString);
            }
        }

        /// <summary>
        /// Initializes a new instance of the QueryStringCollection class.
        /// </summary>
        public QueryStringCollection() : this(true)
        {

        }

        /// <summary>
        /// Initializes a new instance of the QueryStringCollection class.
        /// </summary>
        public QueryStringCollection(NameValueCollection queryString) : base(queryString)
        {

        }

        /// <summary>
        /// Initializes a new instance of the QueryStringCollection class.
        /// </summary>
        public QueryStringCollection(string queryString)
        {
            if (!string.IsNullOrEmpty(queryString))
            {
                foreach (string keyValue in queryString.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Splitting only at the first '=' keeps later ones in the value:
                    // "a=1&b&c=x%3Dy" gives a = "1", b = "" and c = "x=y". Keys are added as they
                    // stand, without decoding.
                    string[] keyAndValue = keyValue.Split(new char[] { '=' }, 2);
                    // Add appends, so a repeated key keeps all its values.
                    this.Add(keyAndValue[0], keyAndValue.Length > 1 ? HttpUtility.UrlDecode(keyAndValue[1]) : string.Empty);
                }
            }
        }

        /// <summary>
        /// Converts the <see cref="QueryStringCollection"/> into a string.
        /// </summary>
        /// <returns>
        /// A string formatted in the standard url query string format. i.e. name=value&name2=value2&etc
        /// </returns>
        public override string ToString()
        {
            StringBuilder retVal = new StringBuilder();
            foreach(string key in this.Keys)
            {
                // A repeated key yields its values joined by commas, which get encoded: a=1 and
                // a=2 come out as "a=1%2c2". Keys are written unencoded.
                retVal.AppendFormat("{0}={1}&", key, HttpUtility.UrlEncode(this[key]));
            }

            // Drops the trailing '&'; an empty collection gives an empty string.
            if (retVal.Length > 0)
                retVal.Remove(retVal.Length - 1, 1);

            return retVal.ToString();
        }
    }
}
