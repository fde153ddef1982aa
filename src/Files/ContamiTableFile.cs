/*
 * Saves two integer threshold arrays, lower then upper, to one CSV file in a Data folder under the
 * working directory, and loads them back. WriteFile puts each low value and then each high value
 * into the CsvClass buffer, which quotes each one and ends it with a comma, and CsvClass.Write
 * stores the result. ReadFile gets the text from CsvClass.Read and splits it on quotes and commas.
 * Both methods depend on that order and on Config.MaxContamiChannel values per array.
 */
namespace BRIVETEC.Files
{
    /// <summary>
    /// Table.csv入出力クラス
    /// </summary>
    public class ContamiTableFile
    {
        private readonly DirectoryClass directory = new DirectoryClass();
        private readonly CsvClass csv = new CsvClass();
        private string _directoryPath;

        /// <summary>
        /// コンストラクタ
        /// </summary> 
        public ContamiTableFile()
        {
            // The folder is fixed at construction, so later changes of the working directory do
            // not move it.
            _directoryPath = directory.CurrentDirectory + @"\Data";
        }

        /// <summary>
        /// ファイルを書き出す
        /// </summary>
        /// <param name="fileName">書き出すファイル名</param>
        /// <param name="low">下限閾値データ</param> 
        /// <param name="high">上限閾値データ</param> 
        /// <returns>書き出し結果</returns>
        public bool WriteFile(string fileName, int[] low, int[] high)
        {
            string path = _directoryPath + @"\" + fileName;
            directory.CreateDirectory(_directoryPath);

            // An existing file is kept as it is and reported as success, so nothing new is written
            // for that name.
            if (csv.FileExistenceCheck(path))
            {
                return true;
            }

            // The shared buffer keeps earlier Append data until cleared, so this reset limits the
            // file to these values.
            csv.Clear();
            foreach (var item in low)
            {
                csv.Append(item.ToString());
            }
            foreach (var item in high)
            {
                csv.Append(item.ToString());
            }
            return csv.Write(path, false);
        }

        /// <summary>
        /// ファイルの内容を読み出す
        /// </summary>
        /// <param name="fileName">読み出すファイル名</param>
        /// <param name="low">下限閾値データに読み込んだデータを格納する</param>
        /// <param name="high">上限閾値データに読み込んだデータを格納する</param>
        /// <returns>読み出し結果</returns>
        public bool ReadFile(string fileName, ref int[] low, ref int[] high)
        {
            string path = _directoryPath + @"\" + fileName;
            if (!csv.FileExistenceCheck(path))
            {
                return false;
            }

            string fileData = csv.Read(path);

            char[] chSeparator = new char[] { '"', ',' };
            // Dropping empty pieces turns "3","8", into just 3 and 8.
            string[] values = fileData.Split(chSeparator, System.StringSplitOptions.RemoveEmptyEntries);

            // Any count other than twice MaxContamiChannel fails before low or high is touched.
            if (values.Length != Config.MaxContamiChannel * 2)//チャンネル数

                return false;
            for (int i = 0; i < Config.MaxContamiChannel; i++)//チャンネル数
            {
                int value;
                // A bad value returns false after earlier entries of low were already replaced;
                // low and high need at least MaxContamiChannel elements.
                if (int.TryParse(values[i], out value))
                {
                    low[i] = value;
                }
                else
                {
                    return false;
                }
            }
            for (int i = 0; i < Config.MaxContamiChannel; i++)//チャンネル数
            {
                int value;
                // Upper values follow the lower block, starting at index MaxContamiChannel.
                if (int.TryParse(values[i + Config.MaxContamiChannel], out value))
                {
                    high[i] = value;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
    }
}
