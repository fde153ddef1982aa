/*
 * Builds CSV text in memory and moves it to and from disk through the StringFileClass read and
 * write methods. Append and AppendLine add quoted values to one buffer that grows until Clear.
 * Write turns the whole buffer into bytes, and Read returns the file text; both go through the
 * encryption helper when Config.FileEncryptEnable is set.
 */
using System.Text;

namespace BRIVETEC.Files
{
    /// <summary> CSV読込 </summary>
    /// <remarks> データ内のカンマでの分割を行うことができます </remarks>
    public class CsvClass : StringFileClass
    {
        /// <summary>
        /// Holds everything appended since construction or the last Clear; Write does not empty it.
        /// </summary>
        private StringBuilder _writeData;
        private string _delimiter = ",";

        public CsvClass()
        {
            _writeData = new StringBuilder();
            _delimiter = ",";
        }

        /// <summary>
        /// Only later Append calls use the new delimiter; text already in the buffer keeps the old
        /// one.
        /// </summary>
        public void SetDelimiter(string str)
        {
            _delimiter = str;
        }

        /// <summary>
        /// 出力用に保存されているデータを取得する
        /// </summary>
        /// <returns>書き込みデータ</returns>
        public string GetData()
        {
            return _writeData.ToString();
        }

        /// <summary>
        /// 書き込み用のデータを削除する
        /// </summary>
        public void Clear()
        {
            _writeData.Clear();
        }

        /// <summary>
        /// １行分のデータを登録する
        /// </summary>
        /// <param name="addData">登録データ</param>
        public void Append(string addData)
        {
            // Every value, the last one too, ends with the delimiter, so Append("12") then
            // Append("34") gives "12","34",.
            _writeData.Append(@"""");
            _writeData.Append(addData);
            _writeData.Append(@"""");
            _writeData.Append(_delimiter);
        }

        /// <summary>
        /// １行分のデータを登録する。（改行あり）
        /// </summary>
        /// <param name="addData">登録データ</param>
        public void AppendLine(string addData)
        {
            // Same quoting as Append, but a line feed takes the place of the delimiter.
            _writeData.Append(@"""");
            _writeData.Append(addData);
            _writeData.Append(@"""");
            _writeData.Append("\n");
        }

        /// <summary>
        /// 指定したファイルに、データを書き込む
        /// </summary>
        /// <param name="path">ファイル名</param>
        /// <param name="append">true=追加書き込み</param>
        /// <returns>results</returns>
        public bool Write(string path, bool append = false)
        {
            string strData = _writeData.ToString();
            byte[] Data;

            // Write and Read both check this flag, so a file has to be read with the same setting
            // it was written with.
            if (Config.FileEncryptEnable)
            {
                Data = BRIVETEC.Files.NordeniaEncryption.Encrypt(strData);
            }
            else
            {
                Data = Encoding.UTF8.GetBytes(strData);
            }
            // This goes to the byte overload, which replaces the file whatever append says and
            // turns any exception into false.
            return WriteFile(path, Data, append);
        }

        /// <summary>
        /// 指定したパスのcsvファイルを読み取る
        /// </summary>
        /// <param name="path">ファイル名</param>
        /// <returns>ファイルの内容</returns>
        public string Read(string path)
        {
            string _filedata = string.Empty;

            if (Config.FileEncryptEnable)
            {
                // ReadFileByte yields a one-byte array when reading fails, and that array is what
                // gets decrypted then.
                _filedata = BRIVETEC.Files.NordeniaEncryption.Decrypt(ReadFileByte(path));
            }
            else
            {
                _filedata = ReadFile(path);
            }

            return _filedata;
        }
    }
}
