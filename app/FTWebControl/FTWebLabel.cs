/*
 * Subclasses Label without adding members, so it behaves exactly as Label.
 */
using System.Web.UI.WebControls;

namespace FTWebControl
{
    public class FTWebLabel : Label
    {
    }
}
