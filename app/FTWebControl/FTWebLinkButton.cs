/*
 * Subclasses LinkButton without adding members, so it behaves as LinkButton.
 */
using System.Web.UI.WebControls;

namespace FTWebControl
{
    public class FTWebLinkButton : LinkButton
    {
    }
}
