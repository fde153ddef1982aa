/*
 * Collects the results of one contamination adjustment run and writes them to a CSV file and a
 * detail log file. The caller sets the paths with SetOutputInfo and may probe them with
 * CheckCreationOutputFile. It then fills values with AddCSVData and AddDetailLog and calls
 * OutputAllFiles. OutputAllFiles builds both texts, encrypts or UTF-8 encodes them according to
 * Config.FileEncryptEnable, and writes each enabled file. RefreshValues clears everything,
 * including the paths, so SetOutputInfo must be called again before the next output. File write
 * failures come back as false instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BRIVETEC.Files;

namespace BRIVETEC
{
    /// <summary>
    /// コンタミ調整の実行結果のファイル出力を担当するクラス
    /// </summary>
    internal class OutputFile
    {
        #region メンバ変数

        /// <summary>
        /// Sets the length of every result array. CreateOutputData reads indexes 0 to
        /// Config.MaxContamiChannel-1, so this must be at least that count.
        /// </summary>
        private int channelSize;

        private CSVValues csvData;

        private List<string> detailLogList;

        private string csvFilePath;

        private string detailLogFilePath;

        private string currentSerialNumber;

        // 調整終了後、ファイルの出力が完了しているかどうか
        public bool IsFileOutputCompleted { get; private set; }

        // 抽出結果のCSVファイル上での列名
        private readonly string[] Headers = { "L0", "L1", "L2", "L3", "L4", "L5", "L6", "L7", "H0", "H1", "H2", "H3", "H4", "H5", "H6", "H7" };

        #endregion

        #region メソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OutputFile(int contamiChannelSize)
        {
            channelSize = contamiChannelSize;

            RefreshValues();
        }

        /// <summary>
        /// 調整結果の抽出結果を削除する
        /// </summary>
        public void RefreshValues()
        {
            // New arrays hold null entries. Any slot never filled appears as an empty cell after
            // its comma in the CSV.
            csvData = new CSVValues(channelSize);

            detailLogList = new List<string>();

            csvFilePath = string.Empty;

            detailLogFilePath = string.Empty;

            currentSerialNumber = string.Empty;

            IsFileOutputCompleted = false;
        }

        /// <summary>
        /// コンタミ調整の実施要求で入力された情報を結果出力用に保持する
        /// </summary>
        /// <param name="outputFolderWithoutLastBackslash">出力先フォルダ(末尾の\は除く)</param>
        /// <param name="serialNumber">シリアル番号</param>
        /// <param name="adjustStartTime">調整開始時刻</param>
        public void SetOutputInfo(string outputFolderWithoutLastBackslash, string serialNumber, DateTime adjustStartTime)
        {
            // ファイル出力に必要なパスを設定する
            csvFilePath = outputFolderWithoutLastBackslash + "\\" + serialNumber + "_" + adjustStartTime.ToString("yyyyMMdd_HHmmss") + ".csv";

            // Both files share the prefix serialNumber_yyyyMMdd_HHmmss and differ only by the .csv
            // and _detail.log endings. A backslash is always inserted after the folder, so the
            // folder must not already end in one.
            detailLogFilePath = outputFolderWithoutLastBackslash + "\\" + serialNumber + "_" + adjustStartTime.ToString("yyyyMMdd_HHmmss") + "_detail.log";

            currentSerialNumber = serialNumber;
        }

        // CSVに出力するデータを追加する
        public void AddCSVData(ParameterType type, DASelectType DAType, int innerChannel, int value)
        {
            // innerChannel indexes the arrays sized by the constructor, and out-of-range indexes
            // throw. A DAType other than Low or High, or an unlisted parameter type, throws
            // InvalidOperationException. Writing the same slot twice keeps the last value.
            switch (type)
            {
                case ParameterType.PreAdjustValue:
                    if (DAType == DASelectType.Low)
                    {
                        csvData.Low.preAdjust[innerChannel] = value.ToString();
                    }
                    else if (DAType == DASelectType.High)
                    {
                        csvData.High.preAdjust[innerChannel] = value.ToString();
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                    break;

                case ParameterType.FinalValue:
                    if (DAType == DASelectType.Low)
                    {
                        csvData.Low.final[innerChannel] = value.ToString();
                    }
                    else if (DAType == DASelectType.High)
                    {
                        csvData.High.final[innerChannel] = value.ToString();
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                    break;

                case ParameterType.CalcContamiValue:
                    if (DAType == DASelectType.Low)
                    {
                        csvData.Low.calcContami[innerChannel] = value.ToString();
                    }
                    else if (DAType == DASelectType.High)
                    {
                        csvData.High.calcContami[innerChannel] = value.ToString();
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                    break;

                case ParameterType.CheckContamiValue:
                    if (DAType == DASelectType.Low)
                    {
                        csvData.Low.checkContami[innerChannel] = value.ToString();
                    }
                    else if (DAType == DASelectType.High)
                    {
                        csvData.High.checkContami[innerChannel] = value.ToString();
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                    break;

                default:
                    throw new InvalidOperationException();
            }
        }

        // ログ情報を追加する
        public void AddDetailLog(NoticeLevel level, ShowMessages messages)
        {
            // Levels other than RemarkLog, Info, Warning and Error are dropped, including
            // CommandLog. Each kept line is stamped with the current local time to hundredths of a
            // second and stores only the Detail text.
            if (level == NoticeLevel.RemarkLog || level == NoticeLevel.Info || level == NoticeLevel.Warning || level == NoticeLevel.Error)
            {
                detailLogList.Add("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ff") + "] : " + messages.Detail);
            }
        }

        /// <summary>
        /// メンバ変数に追加したデータを、ファイルに出力する
        /// </summary>
        /// <returns>ファイル出力の成否((true:ファイル出力成功,false:ファイル出力失敗))</returns>
        public bool OutputAllFiles()
        {
            // Both texts are built before any file is written. If the CSV write fails, the method
            // returns false before the detail log is attempted, and IsFileOutputCompleted stays
            // false.
            var outputFileData = CreateOutputData();

            if (Config.CSVFileOutputEnable)
            {
                if (!OutputRawData(csvFilePath, outputFileData.CSVBytes))
                {
                    return false;
                }
            }

            if (Config.DetailLogFileOutputEnable)
            {
                if (!OutputRawData(detailLogFilePath, outputFileData.DetailLogBytes))
                {
                    return false;
                }
            }

            // ファイル出力完了フラグをtrueにする
            IsFileOutputCompleted = true;
            return true;
        }

        // ファイル出力するデータを作成する
        private OutputFileData CreateOutputData()
        {
            OutputFileData outputFileData = new OutputFileData();

            // CSV出力するデータリスト作成
            string csvOutputData = " SerialNumber : " + currentSerialNumber + Environment.NewLine + Environment.NewLine;

            string channelHeaders = string.Empty;

            // Produces a header row that starts with a comma, leaving the first column for the row
            // labels: ,L0 through L7, then H0 through H7.
            foreach (string header in Headers)
            {
                channelHeaders += "," + header;
            }
            csvOutputData += channelHeaders;
            csvOutputData += Environment.NewLine;

            string preAdjustValues = "PreAdjustValue";
            string preAdjustValuesHigh = string.Empty;

            string finalValues = "FinalValue(Not Offset)";
            string finalValuesHigh = string.Empty;

            string calculatedAdjustResults = "CalculatedAdjustValue";
            string checkedAdjustResultLow = "CheckedAdjustValue";
            string checkedAdjustResultHigh = string.Empty;

            // The loop runs to Config.MaxContamiChannel rather than the stored channel size. It
            // builds the Low and High fragments separately so that each row can place its Low
            // values first.
            for (int i = 0; i < Config.MaxContamiChannel; i++)
            {
                preAdjustValues += "," + csvData.Low.preAdjust[i];
                preAdjustValuesHigh += "," + csvData.High.preAdjust[i];

                finalValues += "," + csvData.Low.final[i];
                finalValuesHigh += "," + csvData.High.final[i];

                calculatedAdjustResults += "," + csvData.Low.calcContami[i];
                checkedAdjustResultLow += "," + csvData.Low.checkContami[i];
                checkedAdjustResultHigh += "," + csvData.High.checkContami[i];
            }
            // Each row is a label, then the Low values, then the High values, matching the header
            // columns. The CalculatedAdjustValue row has no High fragment, so its High cells are
            // missing.
            csvOutputData += preAdjustValues + preAdjustValuesHigh + Environment.NewLine;
            csvOutputData += finalValues + finalValuesHigh + Environment.NewLine;
            csvOutputData += calculatedAdjustResults + Environment.NewLine;
            csvOutputData += checkedAdjustResultLow + checkedAdjustResultHigh + Environment.NewLine;

            // 詳細ログに出力するデータリスト作成
            string detailLogOutputData = "SerialNumber : " + currentSerialNumber + Environment.NewLine + Environment.NewLine;

            // Log lines are written in the order they were added.
            foreach (string log in detailLogList)
            {
                detailLogOutputData += log + Environment.NewLine;
            }

            // Both files are either encrypted or plain UTF-8; the choice is made once per call
            // from Config.FileEncryptEnable.
            if (Config.FileEncryptEnable)
            {
                // 暗号化した配列を返却する
                outputFileData.CSVBytes = NordeniaEncryption.Encrypt(csvOutputData);
                outputFileData.DetailLogBytes = NordeniaEncryption.Encrypt(detailLogOutputData);
            }
            else
            {
                // 平文化した配列を返却する
                outputFileData.CSVBytes = Encoding.UTF8.GetBytes(csvOutputData);
                outputFileData.DetailLogBytes = Encoding.UTF8.GetBytes(detailLogOutputData);
            }
            return outputFileData;
        }

        /// <summary>
        /// ファイルの出力を行う
        /// </summary>
        /// <param name="outputFilePath">出力するファイルのパス</param>
        /// <param name="outputRawData">出力するデータ</param>
        /// <returns>ファイル出力の成否((true:ファイル出力成功,false:ファイル出力失敗))</returns>
        public bool OutputRawData(string outputFilePath, byte[] outputRawData)
        {
            try
            {
                // WriteAllBytes creates or overwrites the file. Any exception, such as a missing
                // folder or denied access, becomes false.
                System.IO.File.WriteAllBytes(outputFilePath, outputRawData);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ファイル出力を行うフォルダに、ファイルが作成できるかを確認する
        /// </summary>
        /// <returns>ファイル出力の可否(true:ファイル出力フォルダにアクセス可,false:ファイル出力フォルダにアクセス不可)</returns>
        public bool CheckCreationOutputFile()
        {
            // ファイルの作成を試み、作成出来るかを確認する
            try
            {
                if (Config.CSVFileOutputEnable)
                {
                    // File.Create truncates an existing file or creates an empty one, and the
                    // stream is closed at once. A successful check therefore leaves empty files at
                    // the enabled paths until OutputAllFiles overwrites them.
                    System.IO.File.Create(csvFilePath).Close();
                }

                if (Config.DetailLogFileOutputEnable)
                {
                    System.IO.File.Create(detailLogFilePath).Close();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion
    }

    // コンタミ調整の実行結果を詰める構造体(CSV出力用)
    public struct CSVValues
    {
        // 抽出結果の配列
        public ContamiResultValues Low;
        /// <summary>
        /// Low feeds the L columns of the CSV and High feeds the H columns.
        /// </summary>
        public ContamiResultValues High;

        // 構造体の配列要素数設定用コンストラクタ
        public CSVValues(int size)
        {
            // A default CSVValues holds ContamiResultValues whose arrays are null. This
            // constructor allocates all eight arrays with the given size.
            Low = new ContamiResultValues(size);
            High = new ContamiResultValues(size);
        }
    }

    // コンタミ調整の実行結果を詰める構造体(値を型別に把握する)
    public struct ContamiResultValues
    {
        // 抽出結果の配列
        public string[] preAdjust, final, calcContami, checkContami;

        // 構造体の配列要素数設定用コンストラクタ
        public ContamiResultValues(int size)
        {
            preAdjust = new string[size];
            final = new string[size];
            calcContami = new string[size];
            checkContami = new string[size];
        }
    }
}
