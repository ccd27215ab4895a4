/*
 * Record of an imported or exported zg file: its id, name and real file path.
 */
namespace Infrastructure.Entites
{
    /// <summary>
    /// 导入或导出过的zg文件记录
    /// </summary>
    public class ZgFileHistoryInfo
    {
        public long Id { get; set; }

        public string Name { get; set; } = "";

        public string RealPath { get; set; } = "";
    }
}
