using System.Xml;

namespace MagSiteLib
{
	/// <summary>本体テキストの種類</summary>
	public enum EBodyType
	{
		/// <summary>整形式XHTMLの断片</summary>
		XhtmlFragment		=0,
		/// <summary>プレーンテキスト</summary>
		PlaneText			=1,
		/// <summary>XHTMLマークアップを含むプレーンテキスト</summary>
		XhtmlByText			=2,
		/// <summary>MagML断片</summary>
		MagML				=3
	}

	/// <summary>MagMLのノードの種類</summary>
	public enum EMagNodeType
	{
		/// <summary>ドキュメントルート</summary>
		Root				= 0 ,
		/// <summary>論理行</summary>
		LogicalLine			= 1 ,
		/// <summary>インラインマークアップ</summary>
		InlineMarkup		= 2 ,
		/// <summary>ブロックマークアップ</summary>
		BlockMarkup			= 3 ,
		/// <summary>テキスト</summary>
		Text				= 4 ,
		/// <summary>ノークック</summary>
		NoCookText			= 5 ,
		/// <summary>エラー表示用テキスト</summary>
		ErrorText			= 6
	}

	/// <summary>MagMLのトークンの種類</summary>
	public enum EMagTokenType
	{
		/// <summary>マークアップ開始タグ</summary>
		MarkupStart			= 0 ,
		/// <summary>マークアップ終了タグ</summary>
		MarkupEnd			= 1 ,
		/// <summary>テキスト</summary>
		Text				= 2 ,
		/// <summary>ノークックテキスト</summary>
		NoCookText			= 3 ,
		/// <summary>改行</summary>
		Newline				= 4 ,
		/// <summary>EOF</summary>
		EOF					= 5 ,
	}

	/// <summary>文字列からオブジェクトを生成するデリゲート</summary>
	public delegate object FromString( string s );

	/// <summary>アイテムIDを含めた記事の名称を取得する</summary>
	public delegate string GetItemFileName(
		ItemID contentItemID , FullKeyword keyword );

	/// <summary>アイテム一覧のサーチマスクを取得する</summary>
	public delegate string GetItemSearchMask();

	/// <summary>PeruAsinのドキュメントを取得するデリゲート</summary>
	public delegate XmlDocument GetPeruAsinDocument( string peruAsinCode );

	/// <summary>正規アイテムが更新されたことを通知するデリゲート</summary>
	public delegate void NotifyUpdate( ItemID itemID ,
		FullKeyword oldKeyword , FullKeyword newKeyword );
}
