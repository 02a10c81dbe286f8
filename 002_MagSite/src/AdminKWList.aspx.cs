/*
 * Defines an admin page that does nothing when it loads: Page_Load is empty, and OnInit only
 * attaches that handler before deferring to the base page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using NestedHtmlWriter;

namespace MagSite {
	public class AdminKWList : System.Web.UI.Page {
		private void Page_Load(object sender, System.EventArgs e) {
		}

		protected override void OnInit(EventArgs e) {
			// CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナに必要です。
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。コード エディタでこのメソッドの内容を 
		/// 変更しないでください。
		/// </summary>
		private void InitializeComponent() {   
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
