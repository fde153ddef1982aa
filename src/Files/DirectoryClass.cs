/*
 * Wraps directory work from System.IO: listing subfolders and files, getting a parent path, and
 * making a folder only when it is missing. CurrentDirectory reads the process working directory on
 * each access, so it follows any change made while running.
 */
using System;
using System.IO;

namespace BRIVETEC.Files
{
    /// <summary> ディレクトリ読込 </summary>
    /// <remarks> 下記の機能を実装しています。 <para>1. 指定したディレクトリの中にあるファイルを列挙する</para><para>2. 階層移動</para></remarks>

    public class DirectoryClass : BaseFileClass
    {
        #region プロパティ

        public string CurrentDirectory
        {
            get
            {
                return Environment.CurrentDirectory;
            }
        }

        #endregion

        #region フォルダファイル

        /// <summary>
        /// ディレクトリの一覧を取得する
        /// </summary>
        /// <param name="path">ディレクトリパス</param>
        /// <returns>ディレクトリの一覧</returns>
        public DirectoryInfo[] GetDirectories(string path)
        {
            DirectoryInfo folder = new DirectoryInfo(path);
            // Only the direct subdirectories are returned, not nested ones.
            return folder.GetDirectories();
        }

        /// <summary>
        /// ディレクトリ内のファイル名を取得する
        /// </summary>
        /// <param name="path">ディレクトリパス</param>
        /// <returns>ファイル一覧</returns>
        public FileInfo[] GetFiles(string path)
        {
            DirectoryInfo folder = new DirectoryInfo(path);
            return folder.GetFiles();
        }

        /// <summary>
        /// 親ディレクトリのパスを取得する
        /// </summary>
        /// <param name="path">ディレクトリパス</param>
        /// <returns>親ディレクトリのパス</returns>
        public string Parent(string path)
        {
            // A root path has no parent; Directory.GetParent returns null there, and ToString on
            // it then throws.
            return Directory.GetParent(path).ToString();
        }

        /// <summary>
        /// ディレクトリを作成する
        /// </summary>
        /// <param name="path">ディレクトリパス</param>
        public void CreateDirectory(string path)
        {
            // Directory.CreateDirectory also builds any missing parent folders along the path.
            if (!base.DirectoryExistenceCheck(path))
            {
                Directory.CreateDirectory(path);
            }
        }
        #endregion
    }
}
