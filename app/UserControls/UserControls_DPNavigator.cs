/*
 * Code-behind for the navigator user control; it has no members of its own.
 */
using System.Web.UI;

public class UserControls_DPNavigator : UserControl
{
}
