/*
 * A user control that holds one Comment object through a read/write property backed by a private
 * field, with no other logic.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using telvatec.SmartEngine.Utility;
using viBlog.Controllers;

namespace viBlog.Classes
{
    public class CommentView : System.Web.UI.UserControl
    {
        private Comment _Comment;
        public Comment Comment
        {
            get { return _Comment; }
            set { _Comment = value; }
        }
    }
}
