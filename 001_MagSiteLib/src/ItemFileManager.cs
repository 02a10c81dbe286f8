/*
 * Keeps the attached-file and resize-cache directories of an item in step when the item is copied,
 * moved or deleted. It works only through directory paths that FileLayout computes from an ItemID.
 * A copy is first built in a ".tmp" sibling of the target directory and then swapped in, while a
 * move renames the source directory into place. In both cases an existing target is first renamed
 * to the backup path, so the previous files survive one replacement. The three public methods lock
 * on the class type, so their calls never overlap one another.
 */
using System.IO;

namespace MagSiteLib
{
	/// <summary>
	/// 添付ファイル、縮小キャッシュファイルの管理を行う。結局コンテンツに関連
	/// づくことが多いので、クラスにまでおこさないがなにか様子を見て切り出す。
	/// </summary>
	public class ItemFileManager
	{
		/// <summary>
		/// Deletes the directory and everything under it. A missing directory is not an error, so
		/// callers can clear temp and backup paths without checking first.
		/// </summary>
		static void removeDirectoryIfExist( string directoryPath )
		{
			if( Directory.Exists( directoryPath ) )
				Directory.Delete( directoryPath, true );
		}

		/// <summary>
		/// ディレクトリを再帰的に何もしない自分へコピーします。
		/// ディレクトリの属性などはコピーされません。
		/// </summary>
		static void recursiveCopy( string srcDirectory, string dstDirectory )
		{
			// The destination is created at each level before files are copied into it. Existing
			// destination content is kept, but File.Copy without overwrite throws if a file of the
			// same name is already there.
			if( !Directory.Exists( dstDirectory ) )
				Directory.CreateDirectory( dstDirectory );

			// Files at this level are copied first, then each subdirectory recurses into a
			// directory of the same name under the destination. For example, src/a/b.png becomes
			// dst/a/b.png.
			foreach( string subFile in Directory.GetFiles( srcDirectory ) )
				File.Copy( subFile,
				           Path.Combine( dstDirectory, Path.GetFileName( subFile ) ) );
			foreach( string subDirectory in Directory.GetDirectories( srcDirectory ) )
				recursiveCopy( subDirectory,
				               Path.Combine( dstDirectory, Path.GetFileName( subDirectory ) ) );
		}

		/// <summary>
		/// Prepares one copy for CopyAttachedFiles. If the source directory is absent it returns
		/// false and touches nothing; otherwise it leaves a complete copy at tempDirectory and an
		/// empty backup slot. The dstDirectory argument is not used here.
		/// </summary>
		static bool copySub( string srcDirectory, string dstDirectory,
		                     string tempDirectory, string bakDirectory )
		{
			if( Directory.Exists( srcDirectory ) )
			{
				// コピーします　→　移行の際にBakファイルがない場合があるので
				// 一度削除し、アプリケーションが落ち＝再開したときに削除
				// 不完全本文を認識できるようにします。
				removeDirectoryIfExist( tempDirectory );
				// If the copy throws partway through, a partial temp directory is left behind, and
				// the removal above clears it on the next call.
				recursiveCopy( srcDirectory, tempDirectory );
				// The old backup is dropped so that the later Directory.Move of the live directory
				// onto the backup path has a free target; Directory.Move throws when its
				// destination already exists.
				removeDirectoryIfExist( bakDirectory );
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// 添付ファイルと縮小キャッシュファイルが存在する場合、指定コンテンツから
		/// 指定コンテンツへコピーする
		/// </summary>
		/// <param name="srcItemID">コピー元コンテンツ名オブジェクト</param>
		/// <param name="dstItemID">コピー先コンテンツ名オブジェクト</param>
		public static void CopyAttachedFiles( ItemID srcItemID, ItemID dstItemID )
		{
			// Both copies are made before either live directory is swapped, so a failure while
			// copying leaves both destination directories as they were.
			lock( typeof( ItemFileManager ) )
			{
				// 添付ファイルを移行します。
				string srcAttachedFileDirectory
					= FileLayout.GetAttachedDirectoryNameWithoutMkDir( srcItemID );
				string dstAttachedFileDirectory
					= FileLayout.GetAttachedDirectoryNameWithoutMkDir( dstItemID );
				// The temp path is the destination path plus ".tmp"; a destination ending in
				// "files" is staged at "files.tmp".
				string tempAttachedFileDirectory = dstAttachedFileDirectory + ".tmp";
				string bakAttachedFileDirectory
					= FileLayout.GetAttachedDirectoryNameForBackupWithoutMkDir( dstItemID );
				bool bAttached
					= copySub( srcAttachedFileDirectory,
					           dstAttachedFileDirectory, tempAttachedFileDirectory, bakAttachedFileDirectory );

				// 縮小キャッシュを移行します。
				string srcResizeCacheDirectory
					= FileLayout.GetResizeCacheDirectoryNameWithoutMkDir( srcItemID );
				string dstResizeCacheDirectory
					= FileLayout.GetResizeCacheDirectoryNameWithoutMkDir( dstItemID );
				string tempResizeCacheDirectory = dstResizeCacheDirectory + ".tmp";
				string bakResizeCacheDirectory
					= FileLayout.GetResizeCacheDirectoryNameForBackupWithoutMkDir( dstItemID );
				bool bResize
					= copySub( srcResizeCacheDirectory,
					           dstResizeCacheDirectory, tempResizeCacheDirectory, bakResizeCacheDirectory );

				// いったんバックアップフォルダに移動させておき、その後本番のフォルダをバックアップに
				// した後、修正フォルダを本番に置きかえます。
				if( bAttached )
				{
					// The current destination becomes the backup only if it exists. With no
					// destination yet, the temp directory is simply renamed into place and no
					// backup is made.
					if( Directory.Exists( dstAttachedFileDirectory ) )
						Directory.Move( dstAttachedFileDirectory, bakAttachedFileDirectory );
					Directory.Move( tempAttachedFileDirectory, dstAttachedFileDirectory );
				}
				if( bResize )
				{
					if( Directory.Exists( dstResizeCacheDirectory ) )
						Directory.Move( dstResizeCacheDirectory, bakResizeCacheDirectory );
					Directory.Move( tempResizeCacheDirectory, dstResizeCacheDirectory );
				}
			}
		}

		/// <summary>
		/// 添付ファイルと縮小キャッシュファイルが存在する場合、指定コンテンツから
		/// 指定コンテンツへ移す。下書きの取り込み等
		/// </summary>
		/// <param name="srcItemID">コピー元コンテンツ名オブジェクト</param>
		/// <param name="dstItemID">コピー先コンテンツ名オブジェクト</param>
		public static void MoveAttachedFiles( ItemID srcItemID, ItemID dstItemID )
		{
			lock( typeof( ItemFileManager ) )
			{
				// These flags record which source directories exist, so the backups for both kinds
				// are cleared before the first rename happens.
				bool moveAttachedFiles = false;
				bool moveResizedCace = false;

				// 添付ファイルを移行します。
				string srcAttachedFileDirectory
					= FileLayout.GetAttachedDirectoryNameWithoutMkDir( srcItemID );
				string dstAttachedFileDirectory
					= FileLayout.GetAttachedDirectoryNameWithoutMkDir( dstItemID );
				string bakAttachedFileDirectory
					= FileLayout.GetAttachedDirectoryNameForBackupWithoutMkDir( dstItemID );

				// 縮小キャッシュを移行します。
				string srcResizeCacheDirectory
					= FileLayout.GetResizeCacheDirectoryNameWithoutMkDir( srcItemID );
				string dstResizeCacheDirectory
					= FileLayout.GetResizeCacheDirectoryNameWithoutMkDir( dstItemID );
				string bakResizeCacheDirectory
					= FileLayout.GetResizeCacheDirectoryNameForBackupWithoutMkDir( dstItemID );

				// いったんバックアップフォルダに移動させておき、その後本番のフォルダをバックアップに
				// した後、修正フォルダを本番に置きかえます。
				if( Directory.Exists( srcAttachedFileDirectory ) )
				{
					moveAttachedFiles = true;
					// Clears the backup slot so that the later rename of the live destination onto
					// it can succeed.
					removeDirectoryIfExist( bakAttachedFileDirectory );
				}
				if( Directory.Exists( srcResizeCacheDirectory ) )
				{
					moveResizedCace = true;
					removeDirectoryIfExist( bakResizeCacheDirectory );
				}

				if( moveAttachedFiles )
				{
					if( Directory.Exists( dstAttachedFileDirectory ) )
						Directory.Move( dstAttachedFileDirectory, bakAttachedFileDirectory );
					// Directory.Move renames the source away, so afterwards the source item has no
					// attached-file directory. Unlike CopyAttachedFiles, no temp copy is built
					// here.
					Directory.Move( srcAttachedFileDirectory,
					                dstAttachedFileDirectory );
				}
				if( moveResizedCace )
				{
					if( Directory.Exists( dstResizeCacheDirectory ) )
						Directory.Move( dstResizeCacheDirectory, bakResizeCacheDirectory );
					Directory.Move( srcResizeCacheDirectory,
					                dstResizeCacheDirectory );
				}
			}
		}

		/// <summary>
		/// 存在するかどうかに関わらず、関連する添付ファイルと縮小キャッシュファイルを
		/// 削除します。
		/// </summary>
		/// <param name="itemID">添付ファイルと縮小キャッシュファイルを削除するコンテンツ名</param>
		public static void RemoveAttachedFiles( ItemID itemID )
		{
			// Removes the live and backup directories of both kinds. Missing ones are skipped, so
			// calling this for an item without attachments does nothing.
			lock( typeof( ItemFileManager ) )
			{
				removeDirectoryIfExist(
					FileLayout.GetAttachedDirectoryNameWithoutMkDir( itemID ) );
				removeDirectoryIfExist(
					FileLayout.GetAttachedDirectoryNameForBackupWithoutMkDir( itemID ) );
				removeDirectoryIfExist(
					FileLayout.GetResizeCacheDirectoryNameWithoutMkDir( itemID ) );
				removeDirectoryIfExist(
					FileLayout.GetResizeCacheDirectoryNameForBackupWithoutMkDir( itemID ) );
			}
		}
	}
}
