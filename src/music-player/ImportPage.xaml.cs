/*
 * Imports .zg files into an Import folder under the working directory and keeps a persisted
 * history of them, shown in a list. On construction the repository's import list is loaded, and
 * records whose file is gone are deleted from the repository. Each import copies the file, passes
 * the copy to ZgFileDecodeProvider.DecodeAndUnZipFile on a worker thread, stores a successful
 * result and adds it to the bound collection through the dispatcher. Delete and clear update the
 * collection, the disk and the repository together, while opening raises OpenFileAction for the
 * host to handle.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using music_player.Model;
using music_player.Common;
using System.Windows.Controls;
using music_player.Services;
using Microsoft.Extensions.DependencyInjection;
using Infrastructure;
using Infrastructure.Entites;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using System;
using System.Collections.Generic;

namespace music_player;

public partial class ImportPage : UserControl
{
    private readonly IZgFileRepository _zgFileRepository;
    public event Action<ZgFileHistoryInfo> OpenFileAction;
    /// <summary>
    /// Bound as the list's ItemsSource, so it is changed on the UI thread; background imports add
    /// to it through the dispatcher.
    /// </summary>
    public ObservableCollection<ZgFileHistoryInfo> FileInfos = new();

    public ImportPage()
    {
        InitializeComponent();
        // Resolved before LoadFileHistoryInfos runs, because that method reads from it.
        _zgFileRepository = App.ServiceProvider.GetService<IZgFileRepository>()!;
        listImported.ItemsSource = FileInfos;
        foreach (var item in LoadFileHistoryInfos())
        {
            FileInfos.Add(item);
        }
    }

    private static string GetImportPath()
    {
        // Relative to Environment.CurrentDirectory, so the folder follows the process working
        // directory. It is created on demand so that callers can copy straight into it.
        var importPath = Path.Combine(Environment.CurrentDirectory, "Import");
        if (!Directory.Exists(importPath))
        {
            Directory.CreateDirectory(importPath);
        }

        return importPath;
    }

    /// <summary>
    /// Prunes as it loads, so each page construction drops stale history.
    /// </summary>
    private List<ZgFileHistoryInfo> LoadFileHistoryInfos()
    {
        var list = new List<ZgFileHistoryInfo>();
        foreach (var item in _zgFileRepository.GetImportList())
        {
            if (File.Exists(item.RealPath))
            {
                list.Add(item);
            }
            else
            {
                _zgFileRepository.DeleteImportFile(item.Id);
            }
        }

        return list;
    }

    /// <summary>
    /// Stops at the first missing file. Earlier files are already copied and queued. For example,
    /// with [a, b, c] and b missing, a is imported, Fail names b, and c is never touched. Success
    /// means only that every file was copied and queued. Decode failures appear later as message
    /// boxes.
    /// </summary>
    public Result ImportFiles(params string[] files)
    {
        foreach (var item in files)
        {
            if (!File.Exists(item))
            {
                return Result.Fail(item + " 文件不存在");
            }

            var destPath = Path.Combine(GetImportPath(), Path.GetFileName(item));
            // Overwrites, so importing the same file name again replaces the earlier copy.
            File.Copy(item, destPath, true);
            // The task is not awaited. A failed Result is shown in the else branch, and an
            // exception thrown inside the task is shown by the OnlyOnFaulted continuation.
            _ = Task.Run(() =>
            {
                var fileInfoResult = ZgFileDecodeProvider.DecodeAndUnZipFile(destPath, null);
                if (fileInfoResult.IsSuccess)
                {
                    fileInfoResult.Data.Id = DateTime.Now.ToTimestamp(true);
                    _zgFileRepository.InsertImportFile(fileInfoResult.Data);
                    Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        FileInfos.Add(fileInfoResult.Data);
                    });
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(() => MessageBox.Show($"{item} 导入失败:\n{fileInfoResult.Message}", "导入"));
                }
            }).ContinueWith(task => Application.Current.Dispatcher.BeginInvoke(() => MessageBox.Show($"{item} 导入失败:\n{task.Exception!.InnerException!.Message}", "导入")),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        return Result.Success(null);
    }

    private void btnImport_Click(object sender, RoutedEventArgs e)
    {
        var fileDialog = new OpenFileDialog { Multiselect = true, Filter = "ZG文件|*.zg" };
        if (fileDialog.ShowDialog() == false)
        {
            return;
        }

        ImportFiles(fileDialog.FileNames);
    }

    private void btnClear_Click(object sender, RoutedEventArgs e)
    {
        // The whole Import folder is deleted recursively. GetImportPath recreates it on the next
        // import.
        FileInfos.Clear();
        var folder = new DirectoryInfo(GetImportPath());
        folder.Delete(true);
        _zgFileRepository.ClearImportFiles();
    }

    private void btnDelete_Click(object sender, RoutedEventArgs e)
    {
        // Copied to a list because removing items from FileInfos changes the live SelectedItems
        // during the loop.
        var selectedItems = listImported.SelectedItems.Cast<ZgFileHistoryInfo>().ToList();
        if (!selectedItems.Any())
        {
            MessageBox.Show("请选择待删除文件!", "温馨提示");
            return;
        }

        if (MessageBox.Show("即将删除:\n" + string.Join('\n', selectedItems.Select(item => item.RealPath)), "删除",
                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
            foreach (var fileInfo in selectedItems)
            {
                FileInfos.Remove(fileInfo);
                File.Delete(fileInfo.RealPath);
                _zgFileRepository.DeleteImportFile(fileInfo.Id);
            }
        }
    }

    private void btnOpen_Click(object sender, RoutedEventArgs e)
    {
        // With several rows selected, only the first is offered for opening.
        var fileInfo = listImported.SelectedItems.Cast<ZgFileHistoryInfo>().FirstOrDefault();
        if (fileInfo == null)
        {
            MessageBox.Show("请选择一个待打开文件!", "温馨提示");
            return;
        }

        if (MessageBox.Show("即将打开文件:\n" + fileInfo.Name, "打开", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
            OpenFileAction?.Invoke(fileInfo);
        }
    }

    private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selectedCount = listImported.SelectedItems.Count;
        var totalCount = listImported.Items.Count;
        // The totalCount check keeps an empty list from showing as all-checked, since otherwise 0
        // == 0.
        importedAllCheck.IsChecked = totalCount != 0 && selectedCount == totalCount;
    }

    private void AllCheck_Checked(object sender, RoutedEventArgs e)
    {
        listImported.SelectAll();
    }

    private void AllCheck_Unchecked(object sender, RoutedEventArgs e)
    {
        // Clears the selection only when every item is still selected. When list_SelectionChanged
        // unchecks the box after a single item is deselected, the rest of the selection is kept.
        if (listImported.SelectedItems.Count == listImported.Items.Count)
        {
            listImported.UnselectAll();
        }
    }

    private void ListImported_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // OriginalSource may be an element inside a row, so the walk climbs to its ListViewItem. A
        // double-click outside any row finds none and opens nothing, and unlike btnOpen there is
        // no confirmation.
        var listViewItem = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
        if (listViewItem != null)
        {
            var fileInfo = listViewItem.DataContext as ZgFileHistoryInfo;
            if (fileInfo != null)
            {
                OpenFileAction?.Invoke(fileInfo);
            }
        }
    }

    /// <summary>
    /// Tests current itself first, then each visual parent, and returns null after passing the
    /// root.
    /// </summary>
    internal static T? FindAncestor<T>(DependencyObject current) where T : DependencyObject
    {
        do
        {
            if (current is T ancestor)
            {
                return ancestor;
            }

            current = VisualTreeHelper.GetParent(current);
        } while (current != null);

        return null;
    }
}
