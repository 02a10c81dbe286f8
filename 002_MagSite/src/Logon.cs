/*
 * Handles the forms-authentication logon page. When OK is clicked it reads the contents ID and the
 * database connection settings from appSettings, then asks ManagementDB whether the entered ID and
 * password are valid for that contents ID. On success it issues the authentication ticket and
 * redirects back to the requested page. A failed attempt waits five seconds before the error
 * message is shown.
 */
using System;
using System.Data;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;

namespace MagSite
{
	public class Logon : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox TextBoxID;
		protected System.Web.UI.WebControls.TextBox TextBoxPassword;
		protected System.Web.UI.WebControls.Literal LiteralMessage;
		protected System.Web.UI.WebControls.Button ButtonOK;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web フォーム デザイナで生成されたコード
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
			this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	
		/// <summary>
		/// Each connection setting is read from appSettings by key and cast to its type; a missing
		/// key or a value of the wrong type makes AppSettingsReader throw, which fails the click.
		/// </summary>
		private NetDicUser2.ManagementDB createManagementDB(System.Configuration.AppSettingsReader conf)
		{	
			return new NetDicUser2.ManagementDB(
				(string) conf.GetValue("workstation id", typeof(string)),
				(int) conf.GetValue("packet size", typeof(int)),
				(string) conf.GetValue("user id", typeof(string)),
				(string) conf.GetValue("data source", typeof(string)),
				(bool) conf.GetValue("persist security info", typeof(bool)),
				(string) conf.GetValue("initial catalog", typeof(string)),
				(string) conf.GetValue("password", typeof(string))
				);
		}

		private void ButtonOK_Click(object sender, System.EventArgs e)
		{		
			System.Configuration.AppSettingsReader conf =
			  new System.Configuration.AppSettingsReader();
			  
			int contentsID = (int) conf.GetValue("contentsID", typeof(int));
			
			NetDicUser2.ManagementDB db = createManagementDB(conf);

			int dummy;
			// RedirectFromLoginPage is given false, so the authentication cookie is not persistent
			// and ends with the browser session.
			if (db.IsValidLoginID(contentsID, TextBoxID.Text, TextBoxPassword.Text, out dummy))
			{
				// ログイン成功
				FormsAuthentication.RedirectFromLoginPage(TextBoxID.Text, false);
			}
			else
			{
				// ログイン失敗
				// 総当たり攻撃だと思われるので、少し待ちをいれる。
				System.Threading.Thread.Sleep(new TimeSpan(0, 0, 5));
				LiteralMessage.Text = "IDまたはパスワードが違うため、ログオンできません。";
				return;
			}
		}
	}
}
