/*
 * Carries the encoded CSV and detail log bytes from CreateOutputData to the writer; both start as
 * empty arrays.
 */
namespace BRIVETEC
{
    // エンコードしたファイルのデータを格納するクラス
    internal class OutputFileData
    {
        public byte[] CSVBytes { get; set; }

        public byte[] DetailLogBytes { get; set; }

        // 配列の初期化
        public OutputFileData()
        {
            CSVBytes = new byte[0];
            DetailLogBytes = new byte[0];
        }
    }
}
