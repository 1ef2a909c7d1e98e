/*
 * Shows or hides the support link at pre-render from a write-only flag that defaults to true, so a
 * value set during page load still takes effect.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

public class UserControls_PopupHeader : UserControl
{
    protected HyperLink lnkSupport;

    private bool showLiveZillaSupport = true;

    public bool ShowLiveZillaSupport
    {
        set { showLiveZillaSupport = value; }
    }

    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        // When the markup has no lnkSupport, the flag has no effect.
        if (lnkSupport != null)
        {
            lnkSupport.Visible = showLiveZillaSupport;
        }
    }
}
