/*
 * Hands out Category objects by name through one shared instance and holds them only by weak
 * reference. While a Category is still referenced elsewhere, every caller gets that same object.
 * Once it has been collected, the next request loads a fresh one from its file.
 */
using System;
using System.Collections;

namespace MagSiteLib {

	/// <summary>
	/// カテゴリファイルオブジェクトを管理する。
	/// </summary>
	/// <remarks>
	/// カテゴリオブジェクトに状態を持たせないための中間層。
	/// システム上に必ず１つだけのオブジェクトを持つ。
	/// </remarks>
	public class CategoryManager {

		/// <summary>
		/// マネージャは１つだけ
		/// </summary>
		public static CategoryManager OnlyOneCache = new CategoryManager();

		public CategoryManager() {
		}

		readonly Hashtable cache = new Hashtable();

		/// <summary>
		/// カテゴリ名でカテゴリオブジェクトを取得する。
		/// </summary>
		/// <param name="categoryName">カテゴリ名</param>
		/// <returns>カテゴリオブジェクト</returns>
		/// <remarks>
		/// カテゴリオブジェクトの状態を保持しないために毎回新しいオブジェクトを生成するのではなく、
		/// あるものはキャッシュから返す。
		/// </remarks>
		public Category GetCategory(string categoryName) {
			lock(this){
				WeakReference weakReference = (WeakReference)cache[categoryName];
				if(weakReference != null){
					Category cached = (Category)weakReference.Target;
					if(cached != null){
						return cached;
					}
				}

				Category category = new Category(categoryName);
				cache[categoryName] = new WeakReference(category);
				return category;
			}
		}
	}
}
