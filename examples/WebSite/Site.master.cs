using System;
using System.Web.UI.WebControls;
using Pegasus.Web.UI;

namespace WebSite
{
    /// <summary>
    /// The site's master page: says which load phase ran.
    /// </summary>
    public class SiteMaster : MasterPageEx
    {
        protected override void OnLoadFirstTime(EventArgs args)
        {
            ((Label)FindChildControl("LoadLabel")).Text = "first time";
        }

        protected override void OnLoadPostBack(EventArgs args)
        {
            ((Label)FindChildControl("LoadLabel")).Text = "postback";
        }
    }
}
