/*
 * Renders one button for each integer from MinValue to MaxValue, storing the bounds and the
 * default value in ViewState so they survive postbacks. On a postback aimed at this control, the
 * posted argument is parsed as an int and raised through OnClick.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebManagement
{
    public partial class ctrlGroupButton : System.Web.UI.UserControl
    {
        public event OnClickHandler OnClick;
        public delegate void OnClickHandler(object sender, OnClickEventArgs args);

        public long DefaultValue
        {
            get { return parseInt(ViewState["DefaultValue"]);}
            set { ViewState["DefaultValue"] = value;}
        }

        public int MinValue
        {
            get { return parseInt(ViewState["MinValue"]); }
            set { ViewState["MinValue"] = value; }
        }

        public int MaxValue
        {
            get { return parseInt(ViewState["MaxValue"]); }
            set { ViewState["MaxValue"] = value; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (this.IsPostBack)
            {
                // Only postbacks whose event target equals this control's ClientID are handled, so
                // several instances on one page do not react to each other.
                if ((this.Page.Request.Params["__EVENTTARGET"] == this.ClientID))
                {
                    ctrlButtonOnclick(this.Page.Request.Params["__EVENTARGUMENT"]);
                }

            }
        }
        private int parseInt(object obj)
        {
            // A missing ViewState entry reads as 0, so a control with no bounds set renders a
            // single button labelled 0.
            return obj == null ? 0 : int.Parse(obj.ToString());
        }

        protected override void OnPreRender(EventArgs e)
        {
            // For example, MinValue 1 and MaxValue 5 give a count of 5, which yields 1 to 5. If
            // MaxValue is below MinValue - 1, the count is negative and Enumerable.Range throws.
            Repeater1.DataSource = Enumerable.Range(MinValue, MaxValue - MinValue + 1);
            Repeater1.DataBind();
            base.OnPreRender(e);
        }

        private void ctrlButtonOnclick(string value)
        {
            if (OnClick != null)
            {

                // Without subscribers the click is dropped. A non-numeric argument makes int.Parse
                // throw.
                OnClickEventArgs e = new OnClickEventArgs { Value = int.Parse(value) };
                OnClick.Invoke(this, e);
            }
        } 

        public class OnClickEventArgs : EventArgs
        {

            private int _value;


            public int Value
            {
                get { return _value; }
                set { _value = value; }
            }
        }
    }
}
