/*
 * Exposes the scrip search box text, trimmed, and the selected search flag, which is "" when
 * nothing is selected.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

public class UserControls_ScripSearchUC : UserControl
{
    protected TextBox txtScrip;
    protected RadioButtonList rblSearchFlag;

    public string DP
    {
        get { return txtScrip.Text.Trim(); }
        set { txtScrip.Text = value; }
    }

    public string SearchFlag
    {
        get { return rblSearchFlag.SelectedValue; }
    }
}
