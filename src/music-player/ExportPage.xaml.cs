/*
 * Lists exported zg files from the repository's export history and exports the currently open song
 * into an Export folder under the current directory. The page holds no song itself. Its host
 * supplies the open file through SaveFileAction and opens a chosen record through OpenFileAction.
 * Each successful export is saved to the history and added to the bound list.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using music_player.Model;
using music_player.Common;
using System.Windows.Controls;
using music_player.Services;
using Microsoft.Extensions.DependencyInjection;
using Infrastructure;
using Infrastructure.Entites;
using System.Windows.Input;

namespace music_player;

public partial class ExportPage : UserControl
{
    private readonly IZgFileRepository _zgFileRepository;
    public event Action<ZgFileHistoryInfo>? OpenFileAction;
    public event Func<UnzipZgFileInfo>? SaveFileAction;
    public ObservableCollection<ZgFileHistoryInfo> FileInfos = new();

    public ExportPage()
    {
        InitializeComponent();
        _zgFileRepository = App.ServiceProvider.GetService<IZgFileRepository>()!;
        // FileInfos is bound before it is filled, so the list shows the saved exports in stored
        // order, plus any added later.
        listExported.ItemsSource = FileInfos;
        foreach (var item in _zgFileRepository.GetExportList())
        {
            FileInfos.Add(item);
        }
    }

    private void btnExport_Click(object sender, RoutedEventArgs e)
    {
        // A null result means either no handler is attached or the host has no open file; both
        // cases get the same prompt.
        var file = SaveFileAction?.Invoke();
        if (file == null)
        {
            MessageBox.Show("请先打开一个文件!", "温馨提示");
            return;
        }

        var exportPath = Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "Export")).FullName;
        var targetPath = Path.Combine(exportPath, file.Name + ".zg");
        var result = ZgFileEncodeProvider.ZipAndEncodeFile(file.Mp3Path, file.TxtPath, targetPath);
        if (result.IsSuccess)
        {
            // The record is added only on success, but the message is shown either way.
            var fileInfo = new ZgFileHistoryInfo { Id = DateTime.Now.ToTimestamp(true), Name = file.Name, RealPath = targetPath };
            _zgFileRepository.InsertExportFile(fileInfo);
            FileInfos.Add(fileInfo);
        }

        MessageBox.Show(result.Message, "导出");
    }

    private void btnOpen_Click(object sender, RoutedEventArgs e)
    {
        if (listExported.SelectedItem is not ZgFileHistoryInfo fileInfo)
        {
            MessageBox.Show("请选择一个待打开文件!", "温馨提示");
            return;
        }

        if (MessageBox.Show("即将打开文件:\n" + fileInfo.Name, "打开", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
            OpenFileAction?.Invoke(fileInfo);
        }
    }

    private void ListExported_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // A double-click opens without the confirmation the button asks for; clicks that land
        // outside an item do nothing.
        var listViewItem = ImportPage.FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
        if (listViewItem?.DataContext is ZgFileHistoryInfo fileInfo)
        {
            OpenFileAction?.Invoke(fileInfo);
        }
    }
}
