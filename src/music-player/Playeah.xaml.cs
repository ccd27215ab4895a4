/*
 * Main window that opens a song file, shows it in the wave page and saves section edits back to
 * it. Entries opened from the import or export control are decoded and unzipped unless they are
 * already unzipped. Each assignment to CurrentFile reloads the wave page with that file's audio
 * and text paths. Section edits from the page are written into CurrentFile, which the export
 * control saves on request.
 */
using music_player.Model;
using music_player.Services;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace music_player
{
    /// <summary>
    /// Playeah.xaml 的交互逻辑
    /// </summary>
    public partial class Playeah : Window
    {
        private UnzipZgFileInfo _currentFile;

        public UnzipZgFileInfo CurrentFile { get => _currentFile; set { _currentFile = value; CurrentFileChangeEvent(_currentFile); } }

        public Playeah()
        {
            InitializeComponent();
            ImportControl.OpenFileAction += OpenFileAction;
            ExportControl.OpenFileAction += OpenFileAction;
            ExportControl.SaveFileAction += ExportControl_SaveFileAction;
            MusicWaveControl.SectionDataChanged += OnSectionDataChanged;
            // Previewing keys lets the wave page's shortcuts run before child controls receive the
            // key.
            this.PreviewKeyDown += OnKeyDown;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (MusicWaveControl.OnKeyDown(sender, e))
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// 当前文件切换
        /// </summary>
        /// <param name="file"></param>
        private void CurrentFileChangeEvent(UnzipZgFileInfo file)
        {
            MusicWaveControl.SetDataSource(file.Mp3Path, file.TxtPath);
        }

        private void OpenFileAction(Infrastructure.Entites.ZgFileHistoryInfo file)
        {
            // Entries that are already unzipped are used directly. Others are decoded from
            // RealPath, and a failed decode only shows its message and leaves the current file
            // unchanged.
            if (!(file is UnzipZgFileInfo item))
            {
                Result<UnzipZgFileInfo> result = ZgFileDecodeProvider.DecodeAndUnZipFile(file.RealPath);
                if (result.IsSuccess)
                {
                    CurrentFile = result.Data;
                }
                else
                {
                    MessageBox.Show(result.Message);
                }
            }
            else
            {
                CurrentFile = item;
            }
        }

        /// <summary>
        /// Saves the current file when there is one and returns it, which may be null.
        /// </summary>
        private UnzipZgFileInfo ExportControl_SaveFileAction()
        {
            CurrentFile?.Save();
            return CurrentFile;
        }

        /// <summary>
        /// Replaces the stored section list, so the next save includes the edits.
        /// </summary>
        private void OnSectionDataChanged(string wavePath, List<MusicSectionBean> sectionList)
        {
            CurrentFile.MusicSections = sectionList;
        }
    }
}
