using System.IO;
using System;

namespace BRIVETEC.Files
{
    /// <summary> ファイル読込のためのベースクラス
    /// <para>1. ファイル存在確認</para>
    /// <para>2. 相対パス取得 </para>
    /// </summary>
    public abstract class BaseFileClass
    {
        /// <summary>
        /// ディレクトリの存在を確認する
        /// </summary>
        /// <param name="path">ディレクトリパス</param>
        /// <returns>存在：true, 存在しない：false</returns>
        public bool DirectoryExistenceCheck(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// ファイルの存在を確認する
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <returns>存在：true, 存在しない：false</returns>
        public bool FileExistenceCheck(string path)
        {
            return File.Exists(path);

        }

        /// <summary>
        /// 1つ目のuriからみた2つ目のuriへの相対パスを取得する
        /// </summary>
        /// <param name="uri1">基準パス</param>
        /// <param name="uri2">相対パス取得したいパス</param>
        /// <returns>基準から見た目的のパス</returns>
        public string GetRelativePath(string uri1, string uri2)
        {
            // Both arguments must be absolute paths or URIs; a relative string makes the Uri
            // constructor throw UriFormatException.
            Uri _uri1 = new Uri(uri1);
            Uri _uri2 = new Uri(uri2);

            // このディレクトリから見た指定ディレクトリの相対パス
            Uri _relativeUri = _uri1.MakeRelativeUri(_uri2);
            // MakeRelativeUri is relative to the folder holding uri1, so "../" is added to step
            // one level higher, and the slashes then become Windows separators. For example,
            // "C:\a\b\c.txt" to "C:\a\d.txt" gives "d.txt" and then "..\d.txt".
            string result = "../" + _relativeUri.ToString();
            result = result.Replace('/', '\\');
            return result;
        }
    }
}
