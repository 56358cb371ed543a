using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;

namespace Pegasus.Web.UI {
    /// <summary>
    /// Master page base class with query string helpers and load phase hooks.
    /// </summary>
    public class MasterPageEx : System.Web.UI.MasterPage  {
        public MasterPageEx()
        {
        }
        #region Query string helpers
        //Fetch QueryParameter from URL. Type is used to TypeConvert the value. If any error occurs the default value is returned
        public TType GetQueryParameter<TType>(string queryParam) {
            return GetQueryParameter<TType>(queryParam, default(TType));
        }
        public TType GetQueryParameter<TType>(string queryParam, TType defaultValue) {
            try {
                string queryString = Request.QueryString[queryParam];
                // An empty value such as "?page=" counts as missing and returns the default.
                if(!string.IsNullOrEmpty(queryString)) {
                    TypeConverter typeConverter=TypeDescriptor.GetConverter(typeof(TType));
                    // Values the converter cannot parse throw and are caught below, so "?page=abc"
                    // read as int returns defaultValue.
                    return (TType)typeConverter.ConvertFrom(queryString);
                }
            } catch(Exception) {}
            return defaultValue;
        }
        //Converts all QueryStrings to a single querystring (useful for forwarding querystrings from a master page)
        public string GetQueryString()  {
            return this.Request.QueryString.ToString();
        }
        #endregion
        #region Event handlers and data loading
        protected override void OnLoad(EventArgs args) {
            base.OnLoad(args);
            if(!IsPostBack) {
                OnLoadFirstTime(args);
            } else {
                OnLoadPostBack(args);
            }
            // Runs on every load, after either branch.
            OnLoadFinish(args);
        }
        protected virtual void OnLoadFirstTime(EventArgs args) {}
        protected virtual void OnLoadPostBack(EventArgs args) {}
        protected virtual void OnLoadFinish(EventArgs args) {}
        #endregion
        #region Logic Methods
        public Control FindChildControl(string controlId) {
            return FindChildControl(Controls, controlId);
        }
        public Control FindChildControl(ControlCollection controls, string controlId) {
            // Depth-first in control order: descendants are searched before later siblings, so the
            // first match wins when IDs repeat.
            foreach(Control control in controls) {
                // A null controlId matches the first control without an ID.
                if(control.ID==controlId)
                    return control;
                Control child=FindChildControl(control.Controls, controlId);
                if(child!=null)
                    return child;
            }
            return null;
        }
        #endregion
    }
}
