/*
 * Holds one program-wide FPGA version record. Setting the FPGAVersion string searches a fixed
 * table of version names and, on a match, sets FPGAInfo to that entry's enum value; with no match,
 * FPGAInfo keeps its previous value. FPGAInfo can also be set directly, which skips the lookup.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace BRIVETEC
{
    public sealed class VersionConfig
    {
        /// <summary>
        /// This is created once by the static initializer before the first use of Instance.
        /// </summary>
        private static VersionConfig m_instance = new VersionConfig();
        private List<FPGAVersionInfo> m_fpgaVersionList;
        private string m_fpgaVersion;
        private FPGAVersions m_fpgaInfo;

        /// <summary>
        /// 本クラスのシングルトンインスタンス
        /// </summary>
        public static VersionConfig Instance
        {
            get { return m_instance; }
        }
        /// <summary>
        /// 本クラスのコンストラクタ
        /// </summary>
        private VersionConfig()
        {
            // The order of entries matters, because the lookup takes the first name found anywhere
            // inside the version string.
            this.m_fpgaVersionList = new List<FPGAVersionInfo>()
            {
                new FPGAVersionInfo()
                {
                    Index = FPGAVersions.Ver_101A,
                    Name = "101A",
                },
                new FPGAVersionInfo()
                {
                    Index = FPGAVersions.Ver_201A,
                    Name = "201A",
                },
                new FPGAVersionInfo()
                {
                    Index = FPGAVersions.Ver_210A,
                    Name = "210A",
                },
                new FPGAVersionInfo()
                {
                    Index = FPGAVersions.Ver_211A,
                    Name = "211A",
                }
            };
        }

        /// <summary>
        /// FPGAバージョンの標記
        /// </summary>
        public string FPGAVersion
        {
            get { return this.m_fpgaVersion; }
            set
            {
                this.m_fpgaVersion = value;
                // Each assignment runs the lookup. A null value makes the Contains call inside it
                // throw NullReferenceException.
                SetFPGAVersion();
            }
        }
        /// <summary>
        /// 該当するFPGAバージョン種類
        /// </summary>
        public FPGAVersions FPGAInfo
        {
            get { return this.m_fpgaInfo; }
            // Setting this directly does not change FPGAVersion and does not check it against the
            // table.
            set { this.m_fpgaInfo = value; }
        }

        /// <summary>
        /// 選択されたFPGAVersionに対する動作を選ぶ
        /// バージョン種類ごとに動作を変更する場合は、以下でswitch文を追加
        /// </summary>
        private void SetFPGAVersion()
        {
            // This is a substring match, so a version string such as "FPGA 210A" picks Ver_210A.
            var foundItem = this.m_fpgaVersionList.FirstOrDefault(x => this.FPGAVersion.Contains(x.Name));
            if (foundItem != null)
            {
                // With no match, m_fpgaInfo keeps its last value, which is the enum default before
                // any match.
                this.m_fpgaInfo = foundItem.Index;
            }
        }
    }
    
    /// <summary>
    /// One table row that pairs an enum value with the name searched for in the version string.
    /// </summary>
    public class FPGAVersionInfo
    {
        public FPGAVersions Index { get; set; }
        public string Name { get; set; }
    }   
}
