/*
 * Contract for the import and export history of zg files: imports can be listed, added, deleted by
 * id or cleared, while exports can only be listed and added.
 */
using Infrastructure.Entites;

namespace Infrastructure
{
    /// <summary>
    /// 导入和导出文件的历史记录
    /// </summary>
    public interface IZgFileRepository
    {
        List<ZgFileHistoryInfo> GetImportList();

        void InsertImportFile(ZgFileHistoryInfo info);

        void DeleteImportFile(long id);

        void ClearImportFiles();

        List<ZgFileHistoryInfo> GetExportList();

        void InsertExportFile(ZgFileHistoryInfo info);
    }
}
