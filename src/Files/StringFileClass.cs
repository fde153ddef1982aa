/*
 * Reads and writes whole files either as text or as raw bytes. The byte methods catch every
 * exception and report it through their return value, while the text methods let exceptions from
 * opening the file reach the caller.
 */
using System.IO;


namespace BRIVETEC.Files
{
    /// <summary> テキストファイル読込 </summary>
    /// <remarks> ファイルの読み込み・書き込みをする </remarks>
    public class StringFileClass : BaseFileClass
    {
        /// <summary>
        /// テキストファイルの読み込み
        /// </summary>
        /// <param name="path">ファイル名</param>
        /// <returns>読み込んだファイルの中身</returns>
        public string ReadFile(string path)
        {
            string _fileData = "";

            // An empty path skips the read and returns an empty string.
            if (path != string.Empty)
            {
                using (StreamReader file = new System.IO.StreamReader(path))
                {
                    _fileData = file.ReadToEnd();
                }
            }
            return _fileData;
        }

        /// <summary>
        /// byte[]型でファイルの読み込み
        /// </summary>
        /// <param name="path">ファイル名</param>
        /// <returns>読み込んだファイルの中身</returns>
        public byte[] ReadFileByte(string path)
        {
            // This one-byte default is what comes back for an empty path or any read failure, so
            // callers cannot tell it from a real one-byte file.
            byte[] _fileData = new byte[1];

            if (path != string.Empty)
            {
                try
                {
                    _fileData = File.ReadAllBytes(path);
                }
                catch
                {
                    return _fileData;
                }
                return _fileData;
            }

            return _fileData;
        }

        /// <summary>
        /// テキストファイルへの書き込み
        /// </summary>
        /// <param name="path">ファイル名（フルパス指定が必要）</param>
        /// <param name="append">true=追加書き込みを行う,default false</param>
        /// <param name="data">書き込みデータ</param>
        ///<return>execute result</return>
        public bool WriteFile(string path, string data, bool append = false)
        {
            // With append false an existing file is overwritten; the result is true whenever no
            // exception is thrown.
            using (StreamWriter sw = new StreamWriter(path, append))
            {
                sw.Write(data);
            }

            return true;
        }


        /// <summary>
        /// byte型でのファイルの書き込み
        /// </summary>
        /// <param name="path">ファイル名（フルパス指定が必要）</param>
        /// <param name="data">ファイル内容</param>
        /// <param name="append">未使用（常に上書き）</param>
        /// <returns>results</returns>
        public bool WriteFile(string path, byte[] data, bool append = false)
        {
            try
            {
                // WriteAllBytes always replaces the file, so append has no effect, and any
                // exception becomes false.
                File.WriteAllBytes(path, data);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
