using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Pegasus.Web.UI;

namespace WebSite
{
    /// <summary>
    /// Greets the name given as ?name=..., through the master page, and remembers it in a cookie.
    /// </summary>
    public class DefaultPage : Page
    {
        protected Label NameLabel;
        protected Label QueryLabel;

        protected void Page_Load(object sender, EventArgs e)
        {
            MasterPageEx master = (MasterPageEx)Master;
            string name = master.GetQueryParameter("name", "stranger");
            NameLabel.Text = HttpUtility.HtmlEncode(name);
            QueryLabel.Text = HttpUtility.HtmlEncode(master.GetQueryString());
            Response.Cookies.Add(new HttpCookie("name", name));
        }
    }
}
