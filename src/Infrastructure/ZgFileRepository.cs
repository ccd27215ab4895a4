/*
 * Keeps the import and export history in one in-memory History object, loaded from a JSON file
 * when constructed and rewritten whole after each change. Every public method runs under one lock,
 * so a change and its save happen together, and reads return new lists.
 */
using Infrastructure.Entites;
using System.Text.Json;

namespace Infrastructure
{
    /// <summary>
    /// 将历史记录保存在工作目录的一个JSON文件中
    /// </summary>
    public class ZgFileRepository : IZgFileRepository
    {
        private readonly string _filePath;
        private readonly object _lock = new object();
        private readonly History _history;

        public ZgFileRepository(string? filePath = null)
        {
            _filePath = filePath ?? Path.Combine(Directory.GetCurrentDirectory(), "ZgFileHistory.json");
            // A missing file, or one holding JSON null, starts an empty history; malformed JSON
            // throws out of the constructor.
            _history = File.Exists(_filePath)
                ? JsonSerializer.Deserialize<History>(File.ReadAllText(_filePath)) ?? new History()
                : new History();
        }

        public List<ZgFileHistoryInfo> GetImportList()
        {
            lock (_lock) { return _history.Imports.ToList(); }
        }

        public void InsertImportFile(ZgFileHistoryInfo info)
        {
            lock (_lock) { _history.Imports.Add(Copy(info)); Save(); }
        }

        public void DeleteImportFile(long id)
        {
            // Removes every record with this id, and saves even when none matched.
            lock (_lock) { _history.Imports.RemoveAll(item => item.Id == id); Save(); }
        }

        public void ClearImportFiles()
        {
            lock (_lock) { _history.Imports.Clear(); Save(); }
        }

        public List<ZgFileHistoryInfo> GetExportList()
        {
            lock (_lock) { return _history.Exports.ToList(); }
        }

        public void InsertExportFile(ZgFileHistoryInfo info)
        {
            lock (_lock) { _history.Exports.Add(Copy(info)); Save(); }
        }

        private static ZgFileHistoryInfo Copy(ZgFileHistoryInfo info)
        {
            // Only these three fields are kept, so a derived record is stored as a plain one, and
            // later changes to the caller's object don't reach the history.
            return new ZgFileHistoryInfo { Id = info.Id, Name = info.Name, RealPath = info.RealPath };
        }

        private void Save()
        {
            File.WriteAllText(_filePath, JsonSerializer.Serialize(_history));
        }

        private class History
        {
            public List<ZgFileHistoryInfo> Imports { get; set; } = new List<ZgFileHistoryInfo>();

            public List<ZgFileHistoryInfo> Exports { get; set; } = new List<ZgFileHistoryInfo>();
        }
    }
}
